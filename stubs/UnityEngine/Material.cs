// Stand-in for UnityEngine.Material: keeps colour, textures, texture offsets and render queue by property name; renders nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();
        private readonly Dictionary<string, Vector2> _offsets = new Dictionary<string, Vector2>();
        private int _renderQueue = -1;

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            _renderQueue = source._renderQueue;
            foreach (KeyValuePair<string, Color> pair in source._colors) _colors[pair.Key] = pair.Value;
            foreach (KeyValuePair<string, Texture> pair in source._textures) _textures[pair.Key] = pair.Value;
            foreach (KeyValuePair<string, Vector2> pair in source._offsets) _offsets[pair.Key] = pair.Value;
        }

        public Shader shader { get; set; }

        public Color color
        {
            get { Color c; return _colors.TryGetValue("_Color", out c) ? c : Color.white; }
            set { _colors["_Color"] = value; }
        }

        public Texture mainTexture
        {
            get { Texture t; return _textures.TryGetValue("_MainTex", out t) ? t : null; }
            set { _textures["_MainTex"] = value; }
        }

        public Vector2 mainTextureOffset
        {
            get { return GetTextureOffset("_MainTex"); }
            set { SetTextureOffset("_MainTex", value); }
        }

        // -1 means "the shader's queue" in Unity; the geometry queue (2000) is reported then.
        public int renderQueue
        {
            get { return _renderQueue >= 0 ? _renderQueue : 2000; }
            set { _renderQueue = value; }
        }

        public Vector2 GetTextureOffset(string propertyName)
        {
            Vector2 v;
            return _offsets.TryGetValue(propertyName, out v) ? v : Vector2.zero;
        }

        public void SetTextureOffset(string propertyName, Vector2 offset)
        {
            _offsets[propertyName] = offset;
        }
    }
}
