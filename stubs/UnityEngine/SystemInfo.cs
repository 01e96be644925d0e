// Stand-in for UnityEngine.SystemInfo: a device id made once and kept in a file under Application.persistentDataPath,
// and fixed names for a device that is not one of the game's special cases.
using System;
using System.IO;

namespace UnityEngine
{
    public static class SystemInfo
    {
        private const string IdFileName = "deviceUniqueIdentifier.txt";

        private static string _idPath;
        private static string _id;

        public static string deviceUniqueIdentifier
        {
            get
            {
                string path = Path.Combine(Application.persistentDataPath, IdFileName);
                if (_id != null && _idPath == path) return _id;
                string id = null;
                if (File.Exists(path)) id = File.ReadAllText(path).Trim();
                if (string.IsNullOrEmpty(id))
                {
                    id = Guid.NewGuid().ToString("N");
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllText(path, id);
                }
                _idPath = path;
                _id = id;
                return id;
            }
        }

        public static string graphicsDeviceName { get { return "Peggle stand-in graphics"; } }
    }
}
