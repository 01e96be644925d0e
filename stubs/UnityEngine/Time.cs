// Stand-in for UnityEngine.Time: game time advanced by EngineLoop.Step (scaled by timeScale); realtimeSinceStartup is the
// sum of the unscaled frame steps, so runs are repeatable.
namespace UnityEngine
{
    public static class Time
    {
        internal static double _time, _fixedTime, _realtime, _levelLoadTime;
        internal static float _deltaTime;
        internal static int _frameCount;
        internal static bool _inFixedStep;

        public static float time { get { return (float)(_inFixedStep ? _fixedTime : _time); } }
        public static float deltaTime { get { return _inFixedStep ? fixedDeltaTime : _deltaTime; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static float realtimeSinceStartup { get { return (float)_realtime; } }
        public static int frameCount { get { return _frameCount; } }
        public static float timeSinceLevelLoad { get { return (float)(_time - _levelLoadTime); } }
    }
}
