// Stand-in for UnityEngine.MaterialPropertyBlock: per-draw colour overrides by shader property id, kept for reading back.
using System.Collections.Generic;

namespace UnityEngine
{
    public class MaterialPropertyBlock
    {
        private readonly Dictionary<int, Color> _colors = new Dictionary<int, Color>();

        public void AddColor(int nameID, Color value) { _colors[nameID] = value; }

        public Color GetColor(int nameID)
        {
            Color c;
            return _colors.TryGetValue(nameID, out c) ? c : new Color(0f, 0f, 0f, 0f);
        }

        public void Clear() { _colors.Clear(); }
    }
}
