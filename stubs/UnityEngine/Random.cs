// Stand-in for UnityEngine.Random: a seedable random source (the same seed gives the same sequence).
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static int _seed = Environment.TickCount;
        private static System.Random _random = new System.Random(_seed);

        public static int seed
        {
            get { return _seed; }
            set { _seed = value; _random = new System.Random(value); }
        }

        // In [0, 1], both ends included, as in Unity.
        public static float value { get { return (float)(_random.Next(0, 16777217) / 16777216.0); } }

        // Inclusive of both ends.
        public static float Range(float min, float max) { return min + (max - min) * value; }

        // Exclusive of max; when max <= min, min is returned.
        public static int Range(int min, int max)
        {
            if (max <= min) return min;
            return min + (int)(_random.NextDouble() * ((long)max - min));
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                double angle = _random.NextDouble() * Math.PI * 2.0;
                double r = Math.Sqrt(_random.NextDouble());
                return new Vector2((float)(Math.Cos(angle) * r), (float)(Math.Sin(angle) * r));
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                double z = _random.NextDouble() * 2.0 - 1.0;
                double angle = _random.NextDouble() * Math.PI * 2.0;
                double r = Math.Sqrt(1.0 - z * z);
                return new Vector3((float)(r * Math.Cos(angle)), (float)(r * Math.Sin(angle)), (float)z);
            }
        }
    }
}
