// Stand-in for UnityEngine.MaterialPropertyBlock: per-draw colour overrides by shader property id; nothing is kept or drawn.
namespace UnityEngine
{
    public class MaterialPropertyBlock
    {
        public void AddColor(int nameID, Color value) { }

        public void Clear() { }
    }
}
