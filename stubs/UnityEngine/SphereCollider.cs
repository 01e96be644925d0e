// Stand-in for UnityEngine.SphereCollider: a local sphere (center, radius); the world radius scales by the largest lossyScale axis.
namespace UnityEngine
{
    public class SphereCollider : Collider
    {
        private Vector3 _center = Vector3.zero;
        private float _radius = 0.5f;

        public Vector3 center
        {
            get { return _center; }
            set { _center = value; }
        }

        public float radius
        {
            get { return _radius; }
            set { _radius = value; }
        }

        public override Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                float scale = Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
                float r = _radius * scale;
                return new Bounds(transform.TransformPoint(_center), new Vector3(r, r, r) * 2f);
            }
        }
    }
}
