// Stand-in for UnityEngine.Mesh: keeps vertices, uv, colours, normals, tangents and triangles (copied in and out,
// as in Unity); bounds follow the vertices. Nothing is drawn.
using System;

namespace UnityEngine
{
    public class Mesh : Object
    {
        private Vector3[] _vertices = new Vector3[0];
        private Vector2[] _uv = new Vector2[0];
        private Color32[] _colors32 = new Color32[0];
        private Vector3[] _normals = new Vector3[0];
        private Vector4[] _tangents = new Vector4[0];
        private int[] _triangles = new int[0];
        private Bounds _bounds;

        public Mesh()
        {
            name = "";
        }

        internal Mesh(Mesh source)
        {
            name = source.name + " (Instance)";
            _vertices = Copy(source._vertices);
            _uv = Copy(source._uv);
            _colors32 = Copy(source._colors32);
            _normals = Copy(source._normals);
            _tangents = Copy(source._tangents);
            _triangles = Copy(source._triangles);
            _bounds = source._bounds;
        }

        private static T[] Copy<T>(T[] values)
        {
            return values == null ? new T[0] : (T[])values.Clone();
        }


        public Vector3[] vertices
        {
            get { return Copy(_vertices); }
            set { _vertices = Copy(value); RecalculateBounds(); }
        }

        public Vector2[] uv
        {
            get { return Copy(_uv); }
            set { _uv = Copy(value); }
        }

        public Color32[] colors32
        {
            get { return Copy(_colors32); }
            set { _colors32 = Copy(value); }
        }

        public Color[] colors
        {
            get { return Array.ConvertAll(_colors32, c => (Color)c); }
            set { _colors32 = value == null ? new Color32[0] : Array.ConvertAll(value, c => (Color32)c); }
        }

        public Vector3[] normals
        {
            get { return Copy(_normals); }
            set { _normals = Copy(value); }
        }

        public Vector4[] tangents
        {
            get { return Copy(_tangents); }
            set { _tangents = Copy(value); }
        }

        public int[] triangles
        {
            get { return Copy(_triangles); }
            set { _triangles = Copy(value); RecalculateBounds(); }
        }

        public Bounds bounds
        {
            get { return _bounds; }
            set { _bounds = value; }
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0)
            {
                _bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Bounds b = new Bounds(_vertices[0], Vector3.zero);
            for (int i = 1; i < _vertices.Length; i++) b.Encapsulate(_vertices[i]);
            _bounds = b;
        }

        public void Clear()
        {
            _vertices = new Vector3[0];
            _uv = new Vector2[0];
            _colors32 = new Color32[0];
            _normals = new Vector3[0];
            _tangents = new Vector4[0];
            _triangles = new int[0];
            _bounds = new Bounds(Vector3.zero, Vector3.zero);
        }

        // Reorders nothing here: there is no GPU to optimise for.
        public void Optimize() { }
    }
}
