/*
 * Loads tunable game settings from JSON and serves them through static Query methods. On startup,
 * and on scene loads spaced more than minimumUpdateInterval apart, LoadServerSideTunables fills
 * _latestText and _latestVersion from built-in resources, then from a newer locally cached copy,
 * then from a newer download. Each stage goes through ProcessLoadedData, which fills the shared
 * static tables only when the JSON's version field matches, and downloads are also written back to
 * the cache. OnTunablesLoaded tells listeners which source the load ended on.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

public class ServerTunablesManager : MonoBehaviour
{
  public enum TunablesSource
  {
    Default,
    Cache,
    LiveData,
  }
  
  public event Action<TunablesSource> OnTunablesLoaded;
  
  /// <summary>
  /// Both names are appended to the base URL built in Awake to form the two download addresses.
  /// </summary>
  static public string DataFileName        = "tunableData.json";
  static public string DataVersionFileName = "tunableDataVersion.txt";

  // Data file names are relative to the base URL
  static private string DownloadBaseURL_live = "https://tunables-live.example/tunables/android/{0}/";
  static private string DownloadBaseURL_stage = "https://tunables-stage.example/tunables/android/{0}/";
  
  /// <summary>
  /// Set in Awake from the server environment and the major version, and null until Awake has run
  /// on some instance.
  /// </summary>
  static private string _baseURL = null;
  
  /// <summary>
  /// Each load stage overwrites _latestText and _latestVersion only when it has something newer.
  /// </summary>
  string _latestText;
  string _latestVersion;

  string _dataDownloadURL;
  string _dataVersionDownloadURL;
  
  // When did we last check the data contents for a change.
  static private float _lastUpdated = float.MinValue;
  
  //CheckFrequency for server vars - once every 30 seconds, unless overridden
  public float minimumUpdateInterval = 30; 

  // Initial values - these get copied from resources at startup in case
  // network is unavailable for server vars fetch.
  public string defaultTunableDataFilename        = "defaultTunableData";
  public string defaultTunableDataVersionFilename = "defaultTunableDataVersion";

  /// <summary>
  /// Rewritten in Awake to full paths under Application.persistentDataPath, where the last
  /// validated data and its version are cached between runs.
  /// </summary>
  public string latestSavedTunableDataFilename        = "latestTunableData.json";
  public string latestSavedTunableDataVersionFilename = "latestTunableDataVersion.txt";

  /// <summary>
  /// Static tables shared by every instance and read by the Query methods: scalar values are kept
  /// as strings, and nested JSON objects are kept as dictionaries.
  /// </summary>
  static Dictionary<string, string> _strings = new Dictionary<string, string>();
  static Dictionary<string, Dictionary<string, object>> _objects = new Dictionary<string, Dictionary<string, object>>();

  static bool _initialized = false;

  /// <summary>
  /// Only logs, so queries made before the first successful ProcessLoadedData still run and fall
  /// back to their default values.
  /// </summary>
  static void CheckInitialized()
  {
    if (!_initialized)
    {
      PDebug.LogError("Server vars not initialized, but an attempt was made to access them! You should probably wait until later in the initialization sequence to access this variable");
    }
  }
  
  public static string QueryString(string key, string defaultValue)
  {
    CheckInitialized();

    if (_strings.ContainsKey(key))
    {
      return _strings[key];
    }
    return defaultValue;
  }

  /// <summary>
  /// A key that is missing or fails float parsing returns defaultValue rather than throwing.
  /// </summary>
  public static float QueryFloat(string key, float defaultValue)
  {
    CheckInitialized();

    if (_strings.ContainsKey(key))
    {
      float value;
      bool success = float.TryParse(_strings[key], out value);
      if (success)
      {
        return value;
      }
    }
    return defaultValue;
  }

  /// <summary>
  /// Accepts only values within 0.001 of a whole number: "4" and "4.0" give 4, and "2.9995" rounds
  /// to 3 with a gap of 0.0005, but "3.5" returns defaultValue.
  /// </summary>
  public static int QueryInt(string key, int defaultValue)
  {
    CheckInitialized();
    
    if (_strings.ContainsKey(key))
    {
      float value;
      bool success = float.TryParse(_strings[key], out value);
      if (success)
      {
        int intValue = Mathf.RoundToInt(value);
        if (Mathf.Abs(intValue - value) < .001f)
        {
          return intValue;
        }
      }
    }
    return defaultValue;
  }

  /// <summary>
  /// Boolean.TryParse accepts "true" or "False" in any case, while "1" or "yes" return
  /// defaultValue.
  /// </summary>
  public static bool QueryBool(string key, bool defaultValue)
  {
    CheckInitialized();
    
    if (_strings.ContainsKey(key))
    {
      bool value;
      bool success = Boolean.TryParse(_strings[key], out value);
      if (success)
      {
        return value;
      }
    }
    return defaultValue;
  }

  /// <summary>
  /// Returns null when the key is absent or holds a scalar value.
  /// </summary>
  public static Dictionary<string, object> QueryObject(string key)
  {
    CheckInitialized();

    Dictionary<string, object> objectValue = null;
    _objects.TryGetValue(key, out objectValue);
    return objectValue;
  }
  
  public string latestText
  {
    get
    {
      return _latestText;
    }
  }
  
  public string latestVersion
  {
    get
    {
      return _latestVersion;
    }
  }
  
  void Awake()
  {
    if (Platform.GetServerEnv() == EPlatform_Server_Environment.Server_Environment_Live)
    {
      _baseURL = String.Format(DownloadBaseURL_live, Platform.GetMajorVersion());
    }
    else
    {
      _baseURL = String.Format(DownloadBaseURL_stage, Platform.GetMajorVersion()); 
    }

    PDebug.Log("Current base URL: " + _baseURL);
    _dataDownloadURL = _baseURL + DataFileName;
    _dataVersionDownloadURL = _baseURL + DataVersionFileName;

    latestSavedTunableDataFilename = Application.persistentDataPath + "/" + latestSavedTunableDataFilename;
    latestSavedTunableDataVersionFilename = Application.persistentDataPath + "/" + latestSavedTunableDataVersionFilename;

    // A negative index forces a load regardless of the update interval.
    OnLevelWasLoaded(-1);
  }
  
  /// <summary>
  /// Unity calls this on each scene load, and because _lastUpdated is static the interval spans
  /// scenes and instances. With an interval of 30, a load at 100 s and a scene load at 120 s, the
  /// check is skipped and logs 20 seconds.
  /// </summary>
  void OnLevelWasLoaded(int unityLevelIndex)
  {
    if (unityLevelIndex < 0 || (Time.time - _lastUpdated) > minimumUpdateInterval)
    {
      LoadServerSideTunables();
    }
    else 
    {
      float secs = (Time.time - _lastUpdated);
      PDebug.Log("Skipping server-vars check, checked " + secs + " seconds ago");
    }
  }

  /// <summary>
  /// Parses _latestText when no decoded dictionary is passed. The JSON must carry a "version" field
  /// whose string form equals _latestVersion exactly, so version text "7" matches a JSON version of
  /// 7.
  /// </summary>
  bool ValidateLoadedData(Dictionary<string, object> decoded = null) {
    if (decoded == null) {
      decoded = (Dictionary<string, object>)MiniJSON.Json.Deserialize(_latestText);
    }
    
    if (decoded == null || !decoded.ContainsKey("version")) {
      return false;
    }
    
    string version = decoded["version"].ToString();
    if (version != _latestVersion) {
      return false;
    }
    
    return true;
  }
  
  void ProcessLoadedData()
  {
    PDebug.Log("ProcessLoadedData: " + _latestVersion + ", contents: " + _latestText);
    
    Dictionary<string, object> decoded = (Dictionary<string, object>)MiniJSON.Json.Deserialize(_latestText);
    if (!ValidateLoadedData(decoded)) {
      Debug.LogError("Loaded data did not validate, returning without applying changes");
      return;
    }
    
    // Scalars are rebuilt from scratch, while nested objects are stored by key. When validation
    // fails above, the previous tables and _initialized are left as they were.
    _strings.Clear();
    
    foreach(string key in decoded.Keys)
    {
      if (decoded[key] is Dictionary<string, object>)
      {
        _objects[key] = (Dictionary<string, object>)decoded[key];
      }
      else 
      {
        string stringValue = decoded[key].ToString();
        _strings[key] = stringValue;
        
        PDebug.Log("\t" + key + " : " + stringValue);
      }
    }
    
    _initialized = true;
  }
  
  /// <summary>
  /// Writes the cache files only when the data validates against its version, so a mismatched pair
  /// never replaces the cache.
  /// </summary>
  void PersistMostRecentData()
  {
    if (!ValidateLoadedData()) {
      PDebug.Log("Skipping server-vars persist, data did not validate");
      return;
    }
    
    Debug.Log ("Server vars persist: " + _latestText);
    WriteToFile(latestSavedTunableDataFilename, _latestText);
    WriteToFile(latestSavedTunableDataVersionFilename, _latestVersion);
  }

  /// <summary>
  /// Applies data in rising order of preference: built-in defaults, then a newer cached copy, then
  /// a newer download. Processing after each stage lets queries see defaults or cached values
  /// before any download finishes.
  /// </summary>
  public void LoadServerSideTunables()
  {
    _lastUpdated = Time.time;

    PDebug.Log("Initializing with default values");
    LoadDefaultTunableData();
    ProcessLoadedData();

    PDebug.Log("Try initializing with cached values");
    TryLoadSavedTunableData();
    ProcessLoadedData();

    // Check to see if we're connected to the network; if not, don't waste cycles/time/battery attempting to reach out
    if (Application.internetReachability != NetworkReachability.NotReachable)
    {
      // Captured by both callbacks: it is set when the remote version proves newer, then paired
      // with the downloaded text so that ValidateLoadedData compares against it.
      string downloadedVersion = String.Empty;
      Action<string> onContentDLComplete = delegate(string newContents) {        
        if (!String.IsNullOrEmpty(newContents))
        {
          _latestVersion = downloadedVersion;
          _latestText = newContents;
          
          ProcessLoadedData();
          PersistMostRecentData();
        }
        // Reported as LiveData even when the body was empty and nothing was applied.
        TunablesLoaded(TunablesSource.LiveData);
      };

      Action<string> onVersionDLComplete = delegate(string versionString) { 
        PDebug.Log("Server-vars version download complete: " + versionString + " on server, local version is " + _latestVersion);
        
        if (!String.IsNullOrEmpty(versionString) && IsNewerVersion(versionString, _latestVersion)) {
          PDebug.Log("New version of server vars available (at rev " + _latestVersion + ", rev " + versionString + " available), downloading...");
          
          downloadedVersion = versionString;
          // The data file is fetched only after its version proves newer, so an up-to-date client
          // downloads just the version file.
          Coroutine co = StartCoroutine(DoDownload(_dataDownloadURL, onContentDLComplete, delegate() {
            Debug.Log ("Error downloading server vars update");
            TunablesLoaded(TunablesSource.Cache);
          }));
        }
        else 
        {
          PDebug.Log("Server-vars are up to date");
          TunablesLoaded(TunablesSource.Cache);
        }
      };

      PDebug.Log("Checking remote server-vars version");
      // Each path below raises OnTunablesLoaded once: Cache for no network, a failed version
      // check, no newer version or a failed data download, and LiveData after the data arrives.
      Coroutine co_ = StartCoroutine(DoDownload(_dataVersionDownloadURL, onVersionDLComplete, delegate() {
        Debug.Log ("Error checking server vars version");
        TunablesLoaded(TunablesSource.Cache);
      }));
    }
    else 
    {
      PDebug.Log("No network connection, skipping server-vars download");
      TunablesLoaded(TunablesSource.Cache);
    }
  }
  
  void TunablesLoaded(TunablesSource source)
  {
    if (OnTunablesLoaded != null)
    {
      OnTunablesLoaded(source);
    }
  }
  
  /// <summary>
  /// ReadFile returns an empty string on failure, so a missing cache leaves the defaults in place.
  /// </summary>
  void TryLoadSavedTunableData()
  {
    PDebug.Log("Checking for locally cached server-vars");
    
    string savedVersion = ReadFile(latestSavedTunableDataVersionFilename);
    string savedText = ReadFile(latestSavedTunableDataFilename);

    if (!string.IsNullOrEmpty(savedVersion) && IsNewerVersion(savedVersion, _latestVersion))
    {
      _latestVersion = savedVersion;
      _latestText = savedText;
      PDebug.Log("Saved tunable data version: " + _latestVersion);
      PDebug.Log("Saved tunable data: " + _latestText);
    }
    else if (!string.IsNullOrEmpty(savedVersion) && IsNewerVersion(_latestVersion, savedVersion)) {
      // This can happen if we update the default client-side tunables with a newer version after receiving a cached version
      // if that happens, we want to keep our newer version, but purge the locally cached version since we won't need it anymore
      PDebug.Log("Locally cached server vars are behind defaults, found version " + savedVersion + " saved, defaults are at " + _latestVersion);
      // Overwrites the older cache with the current defaults, provided they validate.
      PersistMostRecentData();
    }
  }

	/// <summary>
	/// Compares as integers, so "10" counts as newer than "9", which a string comparison would not
	/// give.
	/// </summary>
	bool IsNewerVersion( string checkMe, string againstSavedVersion )
	{
    int checkMeConvert = int.Parse(checkMe);
    int againstSavedConvert = int.Parse(againstSavedVersion);

    return checkMeConvert > againstSavedConvert;
  }
  
  /// <summary>
  /// Catches any exception and logs it, returning an empty string instead.
  /// </summary>
  public static string ReadFile( string file )
  {
    string result = string.Empty;

    try
    {
      result = File.ReadAllText(file);
    }
    catch
    {
      PDebug.Log("Error reading file from " + file);
    }
    
    return result;
  }
  
  public static void WriteToFile( string file, string contents )
  {
    try 
    {
      File.WriteAllText(file, contents);
    }
    catch
    {
      PDebug.LogError("Error writing to file at " + file);
    }
  }
  
  /// <summary>
  /// Runs as a coroutine: onComplete receives the response text, and onError, if given, runs when
  /// WWW reports an error.
  /// </summary>
  IEnumerator DoDownload(string url, Action<string> onComplete, Action onError = null)
  {
    // Skip cache
    url = string.Format("{0}?{1}", url, UnityEngine.Random.value);

    // The random query value added above keeps intermediate caches from serving a stale file.
    PDebug.Log("Loading from " + url + "...");

    WWW www = new WWW(url);
    yield return www;

    if (!string.IsNullOrEmpty(www.error))
    {
      PDebug.Log("Failure loading from " + url + ": " + www.error);
      if (onError != null)
      {
        onError();
      }
    }
    else
    {
      string encodedResult = www.text;

      PDebug.Log("Received response from " + url + ": " + www.text);

      onComplete(encodedResult);
    }
  }

  /// <summary>
  /// Resources.Load takes asset names without an extension, and a missing asset leaves the previous
  /// version or text unchanged.
  /// </summary>
  void LoadDefaultTunableData() 
  {
    TextAsset loadedVersionText = (TextAsset)Resources.Load(defaultTunableDataVersionFilename, typeof(TextAsset));
    if (loadedVersionText != null) 
    {
      _latestVersion = loadedVersionText.text;
      PDebug.Log("Default tunable version: " + _latestVersion);
    }

    TextAsset loadedText = (TextAsset)Resources.Load(defaultTunableDataFilename, typeof(TextAsset));
    if (loadedText != null)
    {
      _latestText = loadedText.text;
      PDebug.Log("Default tunable data: " + _latestText);
    }
  }
  
  public static string GetBaseURL()
  {
    return _baseURL;
  }
}
