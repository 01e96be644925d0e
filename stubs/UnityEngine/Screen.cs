// Stand-in for UnityEngine.Screen: the size of a portrait phone screen (640 x 1136).
namespace UnityEngine
{
    public static class Screen
    {
        private static int _width = 640;
        private static int _height = 1136;

        public static int width { get { return _width; } }
        public static int height { get { return _height; } }
    }
}
