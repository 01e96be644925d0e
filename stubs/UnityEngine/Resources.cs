// Stand-in for UnityEngine.Resources: Load finds the prefabs the host registered (EngineLoop.RegisterPrefab) and the data
// files of the game's Resources folders, which the build copies beside the program ("<path>.<any extension>" as a TextAsset).
using System;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        static string[] _folders;

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (systemTypeInstance.IsAssignableFrom(typeof(GameObject)))
            {
                GameObject prefab = EngineLoop.LoadPrefab(path);
                if (prefab != null) return prefab;
            }
            if (!systemTypeInstance.IsAssignableFrom(typeof(TextAsset))) return null;
            _folders ??= Directory.GetDirectories(AppContext.BaseDirectory, "Resources", SearchOption.AllDirectories);
            foreach (string folder in _folders)
            {
                string dir = Path.GetDirectoryName(Path.Combine(folder, path)), name = Path.GetFileName(path);
                if (!Directory.Exists(dir)) continue;
                foreach (string file in Directory.GetFiles(dir, name + ".*"))
                    if (Path.GetFileNameWithoutExtension(file) == name && !file.EndsWith(".meta") && !file.EndsWith(".cs"))
                        return new TextAsset(File.ReadAllBytes(file)) { name = name };
            }
            return null;
        }
    }
}
