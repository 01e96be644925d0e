// Stand-in for UnityEngine.Rect: an axis-aligned rectangle (x, y, width, height) with Unity's min/max semantics.
using System.Globalization;

namespace UnityEngine
{
    public struct Rect
    {
        private float _xMin;
        private float _yMin;
        private float _width;
        private float _height;

        public Rect(float left, float top, float width, float height)
        {
            _xMin = left; _yMin = top; _width = width; _height = height;
        }

        public float x { get { return _xMin; } set { _xMin = value; } }
        public float y { get { return _yMin; } set { _yMin = value; } }
        public float width { get { return _width; } set { _width = value; } }
        public float height { get { return _height; } set { _height = value; } }

        // Setting a min keeps the opposite edge in place; setting a max keeps the min.
        public float xMin { get { return _xMin; } set { float oldMax = xMax; _xMin = value; _width = oldMax - _xMin; } }
        public float yMin { get { return _yMin; } set { float oldMax = yMax; _yMin = value; _height = oldMax - _yMin; } }
        public float xMax { get { return _width + _xMin; } set { _width = value - _xMin; } }
        public float yMax { get { return _height + _yMin; } set { _height = value - _yMin; } }

        public static bool operator ==(Rect a, Rect b) { return a.x == b.x && a.y == b.y && a.width == b.width && a.height == b.height; }
        public static bool operator !=(Rect a, Rect b) { return !(a == b); }
        public override bool Equals(object other) { return other is Rect && this == (Rect)other; }
        public override int GetHashCode() { return x.GetHashCode() ^ (width.GetHashCode() << 2) ^ (y.GetHashCode() >> 2) ^ (height.GetHashCode() >> 1); }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
        }
    }
}
