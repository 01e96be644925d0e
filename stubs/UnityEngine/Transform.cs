// Stand-in for UnityEngine.Transform: local position/rotation/scale under a parent, with the world values worked out
// through the parent chain; setting parent keeps the world position, rotation and scale (Unity 4).
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Transform : Component
    {
        internal Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();
        internal Vector3 _localPosition;
        internal Quaternion _localRotation = Quaternion.identity;
        internal Vector3 _localScale = Vector3.one;

        internal Transform() { }

        public Vector3 localPosition { get { return _localPosition; } set { _localPosition = value; } }
        public Quaternion localRotation { get { return _localRotation; } set { _localRotation = value; } }
        public Vector3 localScale { get { return _localScale; } set { _localScale = value; } }

        public Vector3 position
        {
            get { return _parent != null ? _parent.TransformPoint(_localPosition) : _localPosition; }
            set { _localPosition = _parent != null ? _parent.InverseTransformPoint(value) : value; }
        }

        public Quaternion rotation
        {
            get { return _parent != null ? _parent.rotation * _localRotation : _localRotation; }
            set { _localRotation = _parent != null ? Quaternion.Inverse(_parent.rotation) * value : value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

        public Vector3 lossyScale { get { return _parent != null ? Vector3.Scale(_parent.lossyScale, _localScale) : _localScale; } }

        public Vector3 up { get { return rotation * Vector3.up; } }

        public Transform parent
        {
            get { return _parent; }
            set
            {
                Transform p = value == null ? null : value;
                if (ReferenceEquals(p, _parent)) return;
                for (Transform t = p; t != null; t = t._parent) if (t == this) return;
                Vector3 pos = position, scale = lossyScale;
                Quaternion rot = rotation;
                bool wasActive = gameObject.activeInHierarchy;
                _parent?._children.Remove(this);
                _parent = p;
                p?._children.Add(this);
                position = pos;
                rotation = rot;
                Vector3 ps = p != null ? p.lossyScale : Vector3.one;
                _localScale = new Vector3(Divide(scale.x, ps.x), Divide(scale.y, ps.y), Divide(scale.z, ps.z));
                EngineLoop.ActiveChanged(gameObject, wasActive);
            }
        }

        static float Divide(float a, float b) { return b == 0f ? a : a / b; }

        public Transform root { get { return _parent != null ? _parent.root : this; } }
        public int childCount { get { return _children.Count; } }
        public Transform GetChild(int index) { return _children[index]; }

        // A child by name, or a path "a/b/c" of names below this transform; inactive children are found too.
        public Transform Find(string name)
        {
            Transform t = this;
            foreach (string part in name.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in t._children) if (child.name == part) { next = child; break; }
                if ((t = next) == null) return null;
            }
            return t;
        }

        public Transform FindChild(string name) { return Find(name); }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = _localRotation * Vector3.Scale(_localScale, p) + _localPosition;
            return _parent != null ? _parent.TransformPoint(local) : local;
        }

        public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 local = Quaternion.Inverse(_localRotation) * ((_parent != null ? _parent.InverseTransformPoint(p) : p) - _localPosition);
            return new Vector3(Divide(local.x, _localScale.x), Divide(local.y, _localScale.y), Divide(local.z, _localScale.z));
        }

        public void Rotate(Vector3 axis, float angle) { _localRotation = _localRotation * Quaternion.AngleAxis(angle, axis); }

        public void Rotate(float xAngle, float yAngle, float zAngle) { _localRotation = _localRotation * Quaternion.Euler(xAngle, yAngle, zAngle); }
    }
}
