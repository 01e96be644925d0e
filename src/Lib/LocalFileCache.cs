/*
 * Stores strings as individual files, keyed by file name, under a folder in the app's persistent
 * data path. It reads them back only while they are younger than an age the caller gives, and it
 * catches and logs every file-system failure instead of throwing.
 */
using System;
using System.IO;
using UnityEngine;

public class LocalFileCache
{
    private static string CacheDirectory = Application.persistentDataPath + "/peggleMobileCache/";
    
    public static void ClearCache()
    {
        try
        {
            // The recursive delete removes the folder with all cached files; Store recreates the
            // folder on its next write.
            Directory.Delete(CacheDirectory, true);
        }
        catch
        {
            PDebug.LogError("Failed to clear cache directory");
        }
    }

    public static void Store(string key, string data)
    {
        string fullPath = CacheDirectory + key;

        try
        {
            if (!Directory.Exists(CacheDirectory))
            {
                Directory.CreateDirectory(CacheDirectory);
            }

            // Overwrites any existing entry for the key and refreshes its write time, which
            // TryLoad uses as the entry's age.
            File.WriteAllText(fullPath, data);
        }
        catch
        {
            PDebug.LogError("Failed to store data in cache: " + key);
        }
    }

    /// <summary>
    /// Attempts to load a file from the device's cache
    /// </summary>
    public static bool TryLoad(string key, float maxAgeSeconds, out string data)
    {
        data = null;
        bool result = false;

        string fullPath = CacheDirectory + key;

        try
        {
            if (File.Exists(fullPath))
            {
                DateTime fileTime = File.GetLastWriteTime(fullPath);
                TimeSpan timePassed = DateTime.Now - fileTime;

                // Age is measured in local time since the last write. E.g. a file written 90 s ago
                // loads with maxAgeSeconds 120 but not with 60, and a maximum of zero or less
                // never loads.
                if (timePassed.TotalSeconds < maxAgeSeconds)
                {
                    data = File.ReadAllText(fullPath);
                    result = true;
                }
            }
        }
        catch
        {
            PDebug.LogError("Failed to load data from cache: " + key);
        }

        // For a missing, stale or unreadable file the result is false and data stays null.
        return result;
    }
}
