// Stand-in for UnityEngine.BoxCollider: a local box (center, size) whose world bounds follow the transform.
namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        private Vector3 _center = Vector3.zero;
        private Vector3 _size = Vector3.one;

        public Vector3 center
        {
            get { return _center; }
            set { _center = value; }
        }

        public Vector3 size
        {
            get { return _size; }
            set { _size = value; }
        }

        public override Bounds bounds
        {
            get { return Renderer.WorldBounds(transform, _center, _size); }
        }
    }
}
