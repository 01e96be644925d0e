// Stand-in for UnityEngine.MeshFilter: holds the mesh of its object. Reading mesh gives this filter its own copy
// of a shared mesh (or a new empty mesh), as in Unity.
namespace UnityEngine
{
    public class MeshFilter : Component
    {
        private Mesh _sharedMesh;
        [System.NonSerialized] private bool _ownsMesh; // a clone does not own its original's mesh

        public Mesh sharedMesh
        {
            get { return _sharedMesh; }
            set { _sharedMesh = value; _ownsMesh = false; }
        }

        public Mesh mesh
        {
            get
            {
                if (_sharedMesh == null)
                {
                    _sharedMesh = new Mesh();
                    _ownsMesh = true;
                }
                else if (!_ownsMesh)
                {
                    _sharedMesh = new Mesh(_sharedMesh);
                    _ownsMesh = true;
                }
                return _sharedMesh;
            }
            set
            {
                _sharedMesh = value;
                _ownsMesh = true;
            }
        }
    }
}
