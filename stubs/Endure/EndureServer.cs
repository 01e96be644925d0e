// Part of the EA Endure stand-in: the folder that stands in for the save server. The server keeps one JSON file an
// account and bucket:
//   <Application.persistentDataPath>/EndureServer/<bucket>/<account id>.json
// A test can write such a file to play "another device saved first".
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace Endure
{
    internal static class EndureServer
    {
        private static readonly JsonSerializerOptions _jsonOptions = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };

        public static bool Online
        {
            get { return Application.internetReachability != NetworkReachability.NotReachable; }
        }

        public static string FilePath(string root, string bucket, string accountId)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                accountId = accountId.Replace(c, '_');
            }
            return Path.Combine(root, bucket, accountId + ".json");
        }

        public static string ServerFile(string bucket, string accountId)
        {
            return FilePath(Path.Combine(Application.persistentDataPath, "EndureServer"), bucket, accountId);
        }

        // The friends' saves shipped with the stand-in (stubs/Endure/server); null when that folder is not found.
        public static string FriendFile(string bucket, string accountId)
        {
            string shipped = EngineLoop.FindRepoFolder("stubs/Endure/server");
            return shipped == null ? null : FilePath(shipped, bucket, accountId);
        }

        public static string ReadText(string path)
        {
            return path != null && File.Exists(path) ? File.ReadAllText(path) : null;
        }

        public static void WriteText(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        public static string ToJson<T>(T data)
        {
            return JsonSerializer.Serialize(data, _jsonOptions);
        }

        public static T FromJson<T>(string json) where T : class
        {
            return json == null ? null : JsonSerializer.Deserialize<T>(json, _jsonOptions);
        }
    }
}
