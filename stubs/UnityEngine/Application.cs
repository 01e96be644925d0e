// Stand-in for UnityEngine.Application: scene loading through EngineLoop (scenes the host registered by name), the data
// folder (setting PEGGLE_DATA_PATH, default <current dir>/PeggleData), network reachability (PEGGLE_OFFLINE=1: none),
// the log callback; OpenURL opens nothing and records the address in EngineLoop.OpenedUrls.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        internal static LogCallback _logCallback;
        internal static int _loadedLevel = -1;
        internal static string _loadedLevelName = "";

        public static bool isPlaying { get { return true; } }
        public static int loadedLevel { get { return _loadedLevel; } }
        public static string loadedLevelName { get { return _loadedLevelName; } }
        public static bool isLoadingLevel { get { return EngineLoop._loads.Count > 0; } }
        public static int targetFrameRate { get; set; } = -1;
        public static RuntimePlatform platform { get { return RuntimePlatform.WindowsPlayer; } }

        public static NetworkReachability internetReachability
        {
            get { return Environment.GetEnvironmentVariable("PEGGLE_OFFLINE") == "1" ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork; }
        }

        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("PEGGLE_DATA_PATH");
                path = string.IsNullOrEmpty(path) ? Path.Combine(Directory.GetCurrentDirectory(), "PeggleData") : Path.GetFullPath(path);
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static void OpenURL(string url) { EngineLoop.OpenedUrls.Add(url); }

        public static void RegisterLogCallback(LogCallback handler) { _logCallback = handler; }

        // Loads happen at the end of the current frame, as in Unity.
        public static void LoadLevel(string name) { EngineLoop.LoadLevel(name, false); }
        public static AsyncOperation LoadLevelAsync(string levelName) { return EngineLoop.LoadLevel(levelName, false); }
        public static AsyncOperation LoadLevelAdditiveAsync(string levelName) { return EngineLoop.LoadLevel(levelName, true); }
    }
}
