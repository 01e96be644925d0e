// Stand-in for UnityEngine.Renderer: keeps enabled and the materials the game sets; draws nothing.
// bounds: the world box of the MeshFilter's mesh on the same object (through the transform), else an empty box at the position.
namespace UnityEngine
{
    public class Renderer : Component
    {
        private bool _enabled = true;
        [System.NonSerialized] private Material _material; // this renderer's own copy; a clone makes its own
        private Material _sharedMaterial;

        public bool enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        // Like Unity, the first read makes this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                if (_material == null)
                {
                    _material = _sharedMaterial != null ? new Material(_sharedMaterial) : new Material((Shader)null);
                    _material.name = _material.name + " (Instance)";
                    _sharedMaterial = _material;
                }
                return _material;
            }
            set
            {
                _material = value;
                _sharedMaterial = value;
            }
        }

        public Material sharedMaterial
        {
            get { return _sharedMaterial; }
            set { _sharedMaterial = value; _material = null; }
        }

        public virtual Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                Mesh mesh = filter != null ? filter.sharedMesh : null;
                if (mesh == null)
                {
                    return new Bounds(transform.position, Vector3.zero);
                }
                return WorldBounds(transform, mesh.bounds.center, mesh.bounds.size);
            }
        }

        // The world axis-aligned box around a local box (centre, size) of the given transform.
        internal static Bounds WorldBounds(Transform t, Vector3 localCenter, Vector3 localSize)
        {
            Vector3 e = localSize * 0.5f;
            Bounds b = new Bounds(t.TransformPoint(localCenter), Vector3.zero);
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = new Vector3(
                    (i & 1) == 0 ? -e.x : e.x,
                    (i & 2) == 0 ? -e.y : e.y,
                    (i & 4) == 0 ? -e.z : e.z);
                b.Encapsulate(t.TransformPoint(localCenter + corner));
            }
            return b;
        }
    }
}
