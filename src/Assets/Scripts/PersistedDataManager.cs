using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml.Serialization;
using UnityEngine;
using Endure;

/// <summary>
/// Class representing a singleton instance responsible for handling persisted
/// data for the game.
/// </summary>
public class PersistedDataManager : MonoBehaviour
{
    /// <summary>
    /// The name of the game object created by the singleton.
    /// </summary>
    public const string StaticInstanceName = "_PersistedDataManager";

    /// <summary>
    /// The URL of the server to use for online saving of persisted data.
    /// </summary>
    public const string OnlineSaveServerURL_Stage = "http://save-stage.example:8080/SaveService/";

    /// <summary>
    /// GetServerURL picks this only when the platform reports the live environment. Every other
    /// environment, including any value added later, gets the stage URL.
    /// </summary>
    public const string OnlineSaveServerURL_Live = "https://save-live.example/SaveService";

    /// <summary>
    /// Format to use for inventory keys in the table.
    /// </summary>
    private const string InventoryKeyFormat = "{0}:{1}";

    /// <summary>
    /// Minimum amount of time allowed between saves (in seconds).
    /// Will be used to throttle how often saves take place.
    /// </summary>
    private const float MinSaveInterval = 1f;



    #region Private Members

    /// <summary>
    /// This is the only local store that DoLocalSave writes. The XML persistor exists only inside
    /// Load, where it is read once and then deleted.
    /// </summary>
    private JSONDataPersistor jsonPersistor = new JSONDataPersistor();
   
    /// <summary>
    /// Holds the authoritative save object. The dictionaries below are working copies, and
    /// DoLocalSave copies them back into its lists before every write.
    /// </summary>
    private PersistedData _persistedData;
    /// <summary>
    /// Keyed by level name. A name with no entry counts as locked, with zero score, stars and lives
    /// lost.
    /// </summary>
    private Dictionary<string, PersistedLevelData> _levelsData = new Dictionary<string, PersistedLevelData>();
    private Dictionary<string, PersistedPreferenceData> _preferences = new Dictionary<string, PersistedPreferenceData>();
    /// <summary>
    /// Category & type are the same combined key used for the other elements of the inventory system however the
    /// value is an object containing more meta data specific to the persistence of these objects.
    /// </summary>
    private Dictionary<string, InventoryItemData> _inventory = new Dictionary<string, InventoryItemData>();

    /// <summary>
    /// The cached heavy-weight PrivatePersistedData persistor.
    /// </summary>
    private Persistor<PrivatePersistedData> _privateDataPersistor;

    /// <summary>
    /// The cached light-weight PublicPersistedData persistor.
    /// </summary>
    private Persistor<PublicPersistedData> _publicDataPersistor;

    /// <summary>
    /// Loader used to sanity check the server data.
    /// </summary>
    private Loader<PrivatePersistedData> _sanityCheckLoader;

    /// <summary>
    /// Parsed version of '_persistedData.nextLifeTime' as a DateTime instance.
    /// </summary>
    private DateTime _parsedNextLifeTime;

    /// <summary>
    /// Set by Save and by a rate-limited online save, and cleared by DoLocalSave.
    /// SaveThrottlingCoroutine checks it once every MinSaveInterval.
    /// </summary>
    private bool _needSave;
    #endregion

    /// <summary>
    /// Called when PrivatePersistedData is Loaded from online
    /// </summary>
    public event Action OnPrivateDataLoaded;

    /// <summary>
    /// Unity builds components through AddComponent, so setup lives in Initialize, which the
    /// instance getter calls.
    /// </summary>
    public PersistedDataManager() {

    }

    #region Singleton

    /// <summary>
    /// Cached static singleton instance.
    /// </summary>
    private static PersistedDataManager _instance = null;

    /// <summary>
    /// Static singleton PersistedDataManager instance.
    /// </summary>
    public static PersistedDataManager instance
    {
        // The first access creates a GameObject that survives scene loads. It also runs Initialize
        // synchronously, so that caller pays for the local load and any migration. Unity's
        // overloaded == makes a destroyed instance compare equal to null, which triggers a rebuild
        // here.
        get
        {
            // Lazily create and initialize the singleton.
            if (_instance == null)
            {
                // Instantiate the game object and initialize it.
                GameObject singleton = new GameObject(StaticInstanceName);

                // Let Unity know we don't want this deleted between
                // scene switches.
                DontDestroyOnLoad(singleton);

                // Add the PersistedDataManager manually.
                _instance = singleton.AddComponent<PersistedDataManager>();

                // Initialize it.
                _instance.Initialize();
            }

            // Return the singleton, which was created in all code paths.
            return _instance;
        }
    }

    #endregion
    
    /// <summary>
    /// Maps any environment other than live to the stage URL. Both persistors and the sanity loader
    /// capture the result once, during Initialize.
    /// </summary>
    public static string GetServerURL()
    {
        string serverURL = null;

        var env = Platform.GetServerEnv();
        if(env == EPlatform_Server_Environment.Server_Environment_Live) {
            serverURL = OnlineSaveServerURL_Live;
        } else {
            serverURL = OnlineSaveServerURL_Stage;
        }

        return serverURL;
    }

    #region Initialization

    /// <summary>
    /// Initializes the PersistedDataManager.
    /// </summary>
    private void Initialize()
    {
        // Gives the object a device-based player ID before anything else runs. Load discards it
        // and rebuilds the state from disk.
        _persistedData = new PersistedData();
        _persistedData.playerID = SystemInfo.deviceUniqueIdentifier;

        string serverURL = GetServerURL();

        // Initialize the POST helper.
        UnityHttpStringPoster poster = UnityHttpStringPoster.GetInstance();

        // Initialize the Persistor and Loader instances.
        _privateDataPersistor = Persistor<PrivatePersistedData>.Create(poster, Application.persistentDataPath, serverURL, ResolvePrivateDataCallback, LoadPrivateDataCallback);
        // Both persistors share the poster, the local data path and the server URL. Only their
        // conflict resolvers and load callbacks differ.
        _publicDataPersistor = Persistor<PublicPersistedData>.Create(poster, Application.persistentDataPath, serverURL, ResolvePublicDataCallback, LoadPublicDataCallback);
        _sanityCheckLoader = Loader<PrivatePersistedData>.Create(poster, serverURL);

        // Must run after the persistors exist. Load's exception path calls DoOnlineSave, which
        // uses _privateDataPersistor.
        Load();

        // Dump to the log.
        if (Application.isPlaying)
        {
            PDebug.Log("<PersistedDataManager> User ID set to " + _persistedData.playerID);
        }

        // Kickoff save throttling
        StartCoroutine(SaveThrottlingCoroutine());
    }

    #endregion

    #region Serialization

    /// <summary>
    /// Loads persisted data.
    /// </summary>
    private void Load()
    {
        // Every cache is reset before reading, so a failed or partial load cannot leave entries
        // from earlier state behind.
        _persistedData = null;
        _levelsData.Clear();
        _preferences.Clear();
        _inventory.Clear();
        _parsedNextLifeTime = DateTime.UtcNow;

        if (Application.isPlaying)
        { 
            // Migration Begin
            bool jsonFileFound = jsonPersistor.Load();
            // Both formats are probed on every start. The XML file only exists until a successful
            // migration deletes it.
            XMLDataPersistor xmlPersistor = new XMLDataPersistor();
            bool xmlFileFound = xmlPersistor.Load();
                        
            // Exactly one of the two files is expected. Finding both goes to the throw below, and
            // its catch replaces the data with a fresh save.
            if (xmlFileFound || jsonFileFound) {
                try {
                    PersistedData outData = null;

                    if (xmlFileFound && !jsonFileFound) {
                        // data migration from v2 to v5
                        outData = PersistedDataMigrator.Migrate(xmlPersistor.data);
                    }
                    else if (!xmlFileFound && jsonFileFound) {
                        // migration from v3 ,v4 and v5
                        outData = PersistedDataMigrator.Migrate(jsonPersistor.data);
                    }
                    else {
                        throw new System.Exception("<PersistedDataManager> Something is very wrong with the save data");
                    }
                    
                    // In the shown code Migrate returns null only when the persistor handed it
                    // null data. Unknown versions throw and land in the catch instead.
                    if (outData != null) {
                        PDebug.Log("<PersistedDataManager> Save data is loaded successfully.");
                        _persistedData = outData;
                        // Migrate leaves data already at the current version untouched, so its own
                        // "Unknown" check never reaches it. This line covers that case.
                        if (_persistedData.playerID == "Unknown") {
                            _persistedData.playerID = SystemInfo.deviceUniqueIdentifier;
                        }
                        // Must run before DoLocalSave. DoLocalSave rebuilds the levels,
                        // preferences and inventory lists from the dictionaries, so saving with
                        // empty caches would wipe them.
                        CachePersistedData();
                        MetricsManager.SyncPersistedFields();
                        // Migration Done, delete the xml file used
                        if (xmlFileFound) { 
                            // Writes the JSON file before deleting the XML one, so the migrated
                            // data is always on disk in at least one format. The next start then
                            // takes the JSON-only path.
                            DoLocalSave(false);
                            xmlPersistor.Delete();
                        }
                    }
                    else {
                    	PDebug.Log("<PersistedDataManager> Data Migration Failed");
                        SetupNewPersistedData();
                    }
                }
                catch (Exception e)
                {
                    PDebug.LogException(e);
                    // Any failure here, including finding both files, ends in fresh data. The old
                    // save is not kept.
                    MetricsManager.SendErrorData("MIGRATION", "exception", string.Empty, string.Empty, string.Empty, string.Empty);
                    PDebug.LogError("<PersistedDataManager> Exception encountered while migrating user data, setting up new user data");
                    SetupNewPersistedData();
                    DoOnlineSave(false);
                }
            }
            else
            {
                // Set here because Migrate, which normally records the migration status, is never
                // called for a new user.
                MetricsManager.telemetry_mig = (int)MIGRATION_STATUS.NewUser;
                PDebug.Log("<PersistedDataManager> No save data found");
                SetupNewPersistedData();
            }
            // Migration End
        }
    }

    /// <summary>
    /// Populates cached dictionaries from the current persisted data.
    /// </summary>
    private void CachePersistedData()
    {
        // A name that appears more than once collapses to its last entry. foreach throws if any of
        // the three lists is null.
        _levelsData.Clear();
        foreach (PersistedLevelData level in _persistedData.levels)
        {
            _levelsData[level.name] = level;
        }

        try
        {
            // DateTime.Parse uses the current culture. A null or unparseable string falls back to
            // now, so GetNextLifeTime reports the next life as due immediately.
            _parsedNextLifeTime = DateTime.Parse(_persistedData.nextLifeTime);
        }
        catch
        {
            _parsedNextLifeTime = DateTime.UtcNow;
        }

        _preferences.Clear();
        foreach (PersistedPreferenceData pref in _persistedData.preferences)
        {
            _preferences[pref.key] = pref;
        }

        _inventory.Clear();
        foreach (var inventoryItem in _persistedData.inventory)
        {
            // Category "boost" with type "bomb" gives the key "boost:bomb". A repeated key keeps
            // the last item.
            string key = GetInventoryItemKey(inventoryItem.category, inventoryItem.type);
            _inventory[key] = inventoryItem;
        }
    }

    /// <summary>
    /// Callback used to resolve openn Endure load conflicts.
    /// </summary>
    private PrivatePersistedData ResolvePrivateDataCallback(PrivatePersistedData lastSuccessfulSave, PrivatePersistedData attempted, PrivatePersistedData onServer)
    {
        PDebug.Log("<PersistedDataManager> ResolvePrivateDataCallback");
        // Let the data parse any server/client conflicts.
        return PrivatePersistedData.ResolveDataCallback(lastSuccessfulSave, attempted, onServer);
    }

    /// <summary>
    /// Callback used when loading of PrivatePersistedData is complete.
    /// </summary>
    /// <param name="data"></param>
    private void LoadPrivateDataCallback(PrivatePersistedData data)
    {
        PDebug.Log("<PersistedDataManager> LoadPrivateDataCallback");
        // Captured before the try blocks so both error reports can include the server's schema
        // version.
        string maxSchemaVersionStr = data.schemaVersion.ToString();
        try
        {
            // Migration begin
            _persistedData.LoadPrivateData(data);
            try
            {
                _persistedData = PersistedDataMigrator.Migrate(_persistedData);
            }
            catch (Exception e)
            {
                PDebug.LogException(e);
                MetricsManager.SendErrorData("ONLINE_MIGRATION", "exception", maxSchemaVersionStr, string.Empty, string.Empty, string.Empty);
                PDebug.LogError("<PersistedDataManager> Exception encountered while migrating user data");
            }
            // Migration End
        }
        catch (Exception e)
        {
            PDebug.LogException(e);
            MetricsManager.SendErrorData("ONLINE_LOADING", "exception", maxSchemaVersionStr, string.Empty, string.Empty, string.Empty);
            PDebug.LogError("<PersistedDataManager> Exception encountered while loading user data");
        }

        // Keeps CachePersistedData and DoLocalSave below from running on a null save object.
        if (_persistedData == null)
        {
            PDebug.LogError("<PersistedDataManager> Load/migrate failed after server load, setting up new user data");
            SetupNewPersistedData();
        }

        // The caches are rebuilt from the merged data first, because DoLocalSave writes them back.
        // The local write passes false, so a server load is never echoed back to the server.
        CachePersistedData();
        DoLocalSave(false);

        // Notify that we've updated with new information
        if (OnPrivateDataLoaded != null) {
            // Listeners run only after the caches and the local file reflect the server data.
            OnPrivateDataLoaded();
        }
    }

    /// <summary>
    /// Callback used to resolve PublicPersistedData load conflicts.
    /// </summary>
    private PublicPersistedData ResolvePublicDataCallback(PublicPersistedData lastSuccessfulSave, PublicPersistedData attempted, PublicPersistedData onServer)
    {
        PDebug.Log("<PersistedDataManager> ResolvePublicDataCallback");
        // Doesn't matter for public data to be any different.
        return onServer;
    }

    /// <summary>
    /// Callback used when load of PublicPersistedData is complete.
    /// </summary>
    private void LoadPublicDataCallback(PublicPersistedData data)
    {   
        // Public data loaded from the server is not applied to local state.
        Debug.Log("<PersistedDataManager> LoadPublicDataCallback");
    }

    /// <summary>
    /// Resets all persisted data to their default values
    /// </summary>
    private void SetupNewPersistedData()
    {
        PDebug.Log("<PersistedDataManager> SetupNewPersistedData");
        _persistedData = new PersistedData();
        _persistedData.playerID = SystemInfo.deviceUniqueIdentifier;
        _levelsData.Clear();
        _parsedNextLifeTime = DateTime.UtcNow;
        _preferences.Clear();
        // Runs after _preferences is cleared. Moving it above the clear would drop anything it
        // records through this manager.
        Preferences.SetDefaultPreferences();
        _inventory.Clear();

        // Saving with online enabled overwrites both the local file and the server copy with the
        // fresh state.
        DoLocalSave(true);
        MetricsManager.SyncPersistedFields();
    }
    
    /// <summary>
    /// Clears any save throttling intervals, so the next call to Endure save is guaranteed to send data
    /// </summary>
    public void ClearEndureThrottles() {
        _privateDataPersistor.ClearInterval();
        _publicDataPersistor.ClearInterval();
    }

    /// <summary>
    /// Saves persisted data.
    /// This will be throttled internally by the save coroutine.
    /// </summary>
    public void Save()
    {
        // Only sets a flag. The write happens on the next coroutine tick, up to MinSaveInterval (1
        // s) later, so ten calls within half a second produce one write.
        _needSave = true;
    }

    /// <summary>
    /// Saves persisted data ignoreing the throttling intellegence
    /// </summary>
    /// <param name="doOnlineSave">If false then only a local save will occur</param>
    public void SaveImmediate(bool doOnlineSave = true)
    {
        // Throttles are cleared first so the online save that follows is not held back by the
        // persistors' intervals.
        instance.ClearEndureThrottles();
        // Passing false still writes locally and clears _needSave, so a pending throttled save is
        // absorbed without an upload.
        DoLocalSave(doOnlineSave);
    }

    /// <summary>
    /// Coroutine that handles the save throttling
    /// </summary>
    IEnumerator SaveThrottlingCoroutine()
    {
        // Runs for as long as the GameObject is active. Unity stops the coroutine if the object is
        // disabled or destroyed.
        while(true) {
            yield return new WaitForSeconds(MinSaveInterval); 
                                 
            if(_needSave) {
                // A throttled save always includes an online save.
                DoLocalSave(true);
            }
        }
    }        

    /// <summary>
    /// Does the local persistor saving and sets up the Endure save.
    /// </summary>
    private void DoLocalSave(bool doOnlineSave)
    {
        if (Application.isPlaying)
        {
            // Stamped before writing so the next load's Migrate treats this file as current and
            // returns it unchanged.
            _persistedData.schemaVersion = JSONDataPersistor.CurrentSchemaVersion;
            // Move from dictionaries back to serializable arrays.
            List<PersistedLevelData> levelDataList = new List<PersistedLevelData>(_levelsData.Values);
            // Levels are sorted by name with culture-sensitive String.Compare, giving a stable
            // file order. Preferences and inventory follow dictionary enumeration order, which is
            // not guaranteed.
            levelDataList.Sort(delegate(PersistedLevelData a, PersistedLevelData b) {
                return String.Compare(a.name, b.name);
            });
            _persistedData.levels = levelDataList;
            _persistedData.preferences = new List<PersistedPreferenceData>(_preferences.Values);
            _persistedData.inventory = new List<InventoryItemData>(_inventory.Values);

            // Save data.
            try
            {
                // A failed write is only logged. _needSave is still cleared below, so nothing
                // retries until the next Save call.
                jsonPersistor.data = _persistedData;
                jsonPersistor.Save();
            }
            catch (Exception e)
            {
                PDebug.LogError("<PersistedDataManager> Failed to save data to " + JSONDataPersistor.PersistedDataFile + ", " + e.ToString());
            }

            _needSave = false;
            if (doOnlineSave)
            {
                DoOnlineSave(false);
            }
        }
    }

    /// <summary>
    /// Gets the Account instance to use for online operations.
    /// </summary>
    /// <returns>The Account instance to use for online operations.</returns>
    private Account GetOnlineAccount()
    {
        Account account = null;
        // The Facebook account is used only when logged in with a non-empty user ID. Otherwise the
        // save goes to a record keyed by the device-derived playerID, so logging in or out
        // switches which server record is written.
        if (FB.IsLoggedIn && !string.IsNullOrEmpty(FB.UserId))
        {
            account = Account.CreateFacebook(FB.UserId, FB.AccessToken);
        }
        else
        {
            account = Account.CreateNoAuth(_persistedData.playerID);
        }

        return account;
    }

    /// <summary>
    /// Does online save.
    /// </summary>
    private void DoOnlineSave(bool sanityCheck)
    {
        // Save data online.
        if (CanDoOnlineTasks())
        {
            PDebug.Log("<PersistedDataManager> Do Online Save");
            Account account = GetOnlineAccount();

            PrivatePersistedData privateData = _persistedData.GetPrivateData();
            // Private and public saves share one callback, so each online save reports two
            // statuses.
            _privateDataPersistor.save(account, privateData, OnSaveComplete);

            PublicPersistedData publicData = _persistedData.GetPublicData();
            _publicDataPersistor.save(account, publicData, OnSaveComplete);
            
            PDebug.Log("<PersistedDataManager> Saved data to server");

            if (sanityCheck)
            {
                SanityCheckServerData();
            }
        }
    }

    /// <summary>
    /// Handles the result of an online save.
    /// </summary>
    private void OnSaveComplete( EndureResponseStatus status ) {
        // Logging out makes later saves fall back to the no-auth account. A request-limit response
        // sets _needSave instead, so the coroutine retries within a second.
        if(status == EndureResponseStatus.AuthenticationError  && SharedManagers.facebookManager.IsFBLoggedIn()) {
            Debug.LogWarning(">>>>> OnSaveComplete: " + status);
            SharedManagers.facebookManager.FBLogout();
            NativeAlertHelper.ShowNativeAlert( "Logged Out", "Please log back into Facebook!", gameObject, "", "" );
        } else if(status == EndureResponseStatus.RequestLimitExceeded) {
            //needs to save again the next update call;
            _needSave = true;
        }
    }

    /// <summary>
    /// Tests server data.
    /// </summary>
    public void SanityCheckServerData()
    {
        // Only logs the schema version held on the server. Local data is never changed here.
        if (CanDoOnlineTasks())
        {
            Account account = GetOnlineAccount();
            string accountID = account.Id;
            _sanityCheckLoader.load(new string[] { accountID },
                                    delegate(EndureResponseStatus responseStatus, IDictionary<string, PrivatePersistedData> data)
                                    {   
                                        // The response may omit the requested account, so the
                                        // lookup is guarded.
                                        if(data.ContainsKey(accountID)) {
                                            PDebug.Log("<PersistedDataManager> Loaded! " + data[accountID].schemaVersion);
                                        }
                                        return;
                                    });
        }
    }
    
        #endregion

    #region Level Data

    /// <summary>
    /// Gets the data tracked for the specified level, creating an entry if one doesn't exist.
    /// </summary>
    /// <param name="name">The name of the level to look up.</param>
    /// <returns>The data for the specified level.</returns>
    private PersistedLevelData GetLevelData(string name)
    {
        // Creates and stores an entry when none exists, so any caller that goes through here makes
        // the level count as known.
        PersistedLevelData level = null;
        _levelsData.TryGetValue(name, out level);
        if (level == null)
        {
            level = new PersistedLevelData();
            _levelsData[name] = level;
        }
        // Reassigned every time so the stored name always matches the dictionary key that
        // DoLocalSave sorts and CachePersistedData rebuilds from.
        level.name = name;

        return level;
    }

    /// <summary>
    /// Records the max score and num stars achieved for the specified level.
    /// </summary>
    /// <param name="name">The name of the level.</param>
    /// <param name="score">The score achieved.</param>
    /// <param name="stars">The number of stars achieved.</param>
    public void RecordLevelData(string name, int score, int stars)
    {
        PersistedLevelData level = GetLevelData(name);
        // Recording a result also unlocks the level.
        level.locked = false;
        // Keeps the best values only. A lower score or star count never overwrites a higher one.
        level.maxScore = Math.Max(level.maxScore, score);
        level.maxStars = Math.Max(level.maxStars, stars);
    }

    /// <summary>
    /// Records that a life has been lost on the specified level.
    /// </summary>
    /// <param name="levelName">The name of the level.</param>
    public void RecordLostLife(string levelName)
    {
        PersistedLevelData level = GetLevelData(levelName);
        // Creates the level entry if it is missing. A lost life on an unseen level therefore adds
        // that level to the save.
        level.livesLost++;
    }

    /// <summary>
    /// Records the specified level as being unlocked.
    /// </summary>
    /// <param name="name">The name of the level.</param>
    public void UnlockLevel(string name)
    {
        PersistedLevelData level = GetLevelData(name);
        level.locked = false;
    }

    /// <summary>
    /// Records the specified level as being locked.
    /// </summary>
    /// <param name="name">The name of the level.</param>
    public void LockLevel(string name)
    {
        // Locking removes the entry entirely, which discards its max score, stars and lives lost.
        _levelsData.Remove(name);
    }

    /// <summary>
    /// Gets a value indicating whether or not the specified level is locked.
    /// </summary>
    /// <param name="name">The name of the level.</param>
    /// <returns></returns>
    public bool IsLevelLocked(string name)
    {
        PersistedLevelData level = null;
        _levelsData.TryGetValue(name, out level);
        // A missing entry reads as locked. An existing entry reports its own flag.
        return ((level != null) ? level.locked : true);
    }

    /// <summary>
    /// Gets the max number of stars achieved on the specified level.
    /// </summary>
    /// <param name="name">The name of the level.</param>
    /// <returns>The max number of stars achieved</returns>
    public int GetLevelMaxStars(string name)
    {
        PersistedLevelData level = null;
        _levelsData.TryGetValue(name, out level);
        return ((level != null) ? level.maxStars : 0);
    }

    /// <summary>
    /// Gets the max score achieved on the specified level.
    /// </summary>
    /// <param name="name">The name of the level.</param>
    /// <returns>The max score achieved</returns>
    public int GetLevelMaxScore(string name)
    {
        PersistedLevelData level = null;
        _levelsData.TryGetValue(name, out level);
        return ((level != null) ? level.maxScore : 0);
    }

    /// <summary>
    /// Gets the number of lives lost on the specified level.
    /// </summary>
    /// <param name="name">The name of the level.</param>
    /// <returns>The number of lives lost</returns>
    public int GetLivesLostOnLevel(string name)
    {
        PersistedLevelData level = null;
        _levelsData.TryGetValue(name, out level);
        return ((level != null) ? level.livesLost : 0);
    }

    /// <summary>
    /// Activates the crew gate for the specified level
    /// </summary>
    public void ActivateCrewGate(string crewGateName, int crewGateTimerDurationInHours)
    {
        // get the crew gate timer end time
        string crewGateTimerEndTime = DateTime.UtcNow.AddHours(crewGateTimerDurationInHours).ToString();

        // activate a crew gate
        _persistedData.crewGateName = crewGateName;
        // The end time set here is UTC, formatted with the current culture's default DateTime
        // format. Readers must parse it the same way.
        _persistedData.crewGateIsCompleted = false;
        _persistedData.crewGateTimerEndTime = crewGateTimerEndTime;
        
        Save();
    }
    /// <summary>
    /// Sets the state of the current crew gate to be complete and clears the timer if it is active
    /// </summary>
    public void MarkCrewGateComplete()
    {
        _persistedData.crewGateIsCompleted = true;
        // An empty end time means no timer is running. The v2 to v3 migration writes the same
        // value for gates it marks complete.
        _persistedData.crewGateTimerEndTime = string.Empty;
        _persistedData.crewGateFacebookIDs.Clear();
        
        Save();
    }
    
    /// <summary>
    /// Sets the state of the LN enable
    /// </summary>
    public void SetLocalNotificationEnabled(bool enabled)
    {
        _persistedData.localNotificationEnabled = enabled;

        Save();
    }

    /// <summary>
    /// Gets the name of the current crew gate
    /// </summary>       
    public string  GetCrewGateName()
    {
        return _persistedData.crewGateName;
    }    
    
    /// <summary>
    /// Gets the current status of the state of the current crew gate
    /// </summary>
    public bool IsCrewGateCompleted()
    {
        return _persistedData.crewGateIsCompleted;
    }
    
    /// <summary>
    /// Gets the state of the local notification
    /// </summary>
    public bool IsLocalNotificationEnabled()
    {
        return _persistedData.localNotificationEnabled;
    }
    
    /// <summary>
    /// Gets the crew gate duration timer end time
    /// </summary>
    public string GetCrewGateTimerEndTime()
    {
        return _persistedData.crewGateTimerEndTime;
    }
    
    /// <summary>
    /// Gets the last return flow time
    /// </summary>
    public string GetLastReturnFlowTime()
    {
        return _persistedData.lastReturnFlowTime;
    }
    
    /// <summary>
    /// Sets the last return flow time, then saves it
    /// </summary>
    public void SetLastReturnFlowTime(string time)
    {
        _persistedData.lastReturnFlowTime = time;
        Save();
    }
    
    /// <summary>
    /// Returns the list of crew member facebook ID's
    /// </summary>
    public List<string> GetCrewGateFacebookIDs()
    {
        // Returns the stored list itself. Changes a caller makes go into saved data but do not
        // call Save.
        return _persistedData.crewGateFacebookIDs;
    }
    
    /// <summary>
    /// Adds a new crew gate facebook ID
    /// </summary>
    public void AddCrewGateFacebookID(string facebookID)
    {
        // List.Add does not check for duplicates, so the same ID can be recorded twice.
        _persistedData.crewGateFacebookIDs.Add(facebookID);
        
        Save();
    }
    
    /// <summary>
    /// Checks to see if a reward has been accepted
    /// </summary>
    /// <param name="receipt">The reward receipt</param>
    /// <returns>True if reward has been accepted</returns>
    public bool IsRewardAccepted(string receipt)
    {
        return _persistedData.acceptedRewards.Contains(receipt);
    }
    
    /// <summary>
    /// Marks a reward as accepted
    /// </summary>
    /// <param name="receipt">The reward receipt</param>
    public void MarkRewardAccepted(string receipt)
    {
        _persistedData.acceptedRewards.Add(receipt);
        Save();
    }

    #endregion

    #region Player Data

    /// <summary>
    /// Deletes all persisted data and resets to fresh state.
    /// </summary>
    public void DeleteData()
    {
        if (Application.isPlaying)
        {
            try
            {
                // Only the JSON file is deleted. SetupNewPersistedData then recreates it and
                // overwrites the server copy with fresh data.
                jsonPersistor.Delete();
                PDebug.Log("<PersistedDataManager> Deleted data from " + JSONDataPersistor.PersistedDataFile);
            }
            catch
            {
                PDebug.LogError("<PersistedDataManager> Failed to delete data from " + JSONDataPersistor.PersistedDataFile);
            }
            SetupNewPersistedData();
        }
    }

    /// <summary>
    /// Gets the number of lives the player has available.
    /// </summary>
    /// <returns>The number of lives available</returns>
    public int GetLifeCount()
    {
        return _persistedData.lifeCount;
    }

    /// <summary>
    /// Gets the amount of coins the player has.
    /// </summary>
    /// <returns>The coins amount</returns>
    public long GetCoinBalance()
    {
        return _persistedData.coinBalance;
    }

    /// <summary>
    /// Gets the DateTime of the next life the player will earn.
    /// </summary>
    /// <returns>The next time a life will be earned</returns>
    public DateTime GetNextLifeTime()
    {
        // Returns the cached value rather than re-parsing the stored string. RecordLifeData and
        // CachePersistedData keep the two in step.
        return _parsedNextLifeTime;
    }

    /// <summary>
    /// Records life data -- number of lives available and time of next life to be earned.
    /// </summary>
    /// <param name="lifeCount">The number of lives.</param>
    /// <param name="nextLifeTime">The time of the next life.</param>
    public void RecordLifeData(int lifeCount, DateTime nextLifeTime)
    {
        _persistedData.SetLifeCount(lifeCount, nextLifeTime);
        // Updated together with the stored value. Skipping either one would make GetNextLifeTime
        // disagree with the saved data until the next reload.
        _parsedNextLifeTime = nextLifeTime;

        // Save, since it's important data to persist.
        Save();
    }

    /// <summary>
    /// Records coin data -- number of coins available.
    /// </summary>
    /// <param name="amount">The number of coins.</param>
    public void RecordCoinData(long amount)
    {
        _persistedData.SetCoinBalance(amount);

        // Save, since important data to persist.
        Save();
    }

    /// <summary>
    /// Determines whether unlimited lives are active.
    /// </summary>
    /// <returns>True if unlimited lives are active.</returns>
    public bool GetUnlimitedLivesActive()
    {
        return _persistedData.unlimitedLivesActive;
    }

    /// <summary>
    /// Sets whether unlimited lives are active.
    /// </summary>
    /// <param name="active">If true, unlimited lives active.</param>
    public void SetUnlimitedLivesActive(bool active)
    {
        _persistedData.unlimitedLivesActive = active;

        // Save, since important data to persist.
        Save();
    }

    /// <summary>
    /// Gets the index of the boss battle series they are currently on or are next to face.
    /// </summary>
    /// <returns>Index of current or next boss battle series</returns>
    public int GetBossBattleCurrentSeriesIndex()
    {
        return _persistedData.bossBattleCurrentSeriesIndex;
    }

    public void IncrementBossBattleCurrentSeriesIndex()
    {
        _persistedData.bossBattleCurrentSeriesIndex++;

        // Save, since important data to persist.
        Save();
    }

    public void ClearBossBattleCurrentSeriesIndex()
    {
        _persistedData.bossBattleCurrentSeriesIndex = 0;

        // Save, since important data to persist.
        Save();
    }

    #endregion

    #region Preferences

    /// <summary>
    /// Gets the number of preferences tracked.
    /// </summary>
    /// <returns>The number of preferences tracked.</returns>
    public int GetPreferencesCount()
    {
        // The count includes keys that were only read, because GetPreferenceData creates missing
        // entries.
        return _preferences.Count;
    }

    /// <summary>
    /// Looks up the specified preference value.
    /// </summary>
    /// <param name="key">The preference key.</param>
    /// <returns>Whether the preference is on/off</returns>
    public bool GetPreference(string key)
    {
        // Reading an unknown key creates an entry with the type's default value, and that entry is
        // saved on the next write.
        PersistedPreferenceData pref = GetPreferenceData(key);
        return pref.value;
    }

    /// <summary>
    /// Sets the specified preference value.
    /// </summary>
    /// <param name="key">The preference key.</param>
    /// <param name="value">The value to set.</param>
    public void SetPreference(string key, bool value)
    {
        PersistedPreferenceData pref = GetPreferenceData(key);
        pref.value = value;
    }

    /// <summary>
    /// Gets the PersistedPreferenceData instance for the specified key.  This will
    /// constitute a lookup and creation of a temporary cache when the key isn't yet
    /// inserted into the backing list.
    /// </summary>
    /// <param name="key">The preference key.</param>
    /// <returns>The PersistedPreferenceData instance found or created.</returns>
    private PersistedPreferenceData GetPreferenceData(string key)
    {
        PersistedPreferenceData pref = null;
        _preferences.TryGetValue(key, out pref);
        if (pref == null)
        {
            pref = new PersistedPreferenceData();
            _preferences[key] = pref;
        }
        pref.key = key;
        return pref;
    }

    /// <summary>
    /// Gets the dictionary of preferences and their values.
    /// </summary>
    /// <returns>Dictionary of preferences and their values.</returns>
    public Dictionary<string, bool> GetPreferences()
    {
        // Builds a copy, so changing the returned dictionary does not affect stored preferences.
        Dictionary<string, bool> values = new Dictionary<string, bool>();
        foreach (PersistedPreferenceData pref in _preferences.Values)
        {
            values[pref.key] = pref.value;
        }
        return values;
    }

    #endregion

    #region Inventory System

    /// <summary>
    /// Returns a string key used to get and store data related to a given item set.
    /// </summary>
    /// <param name="category">The category of the item.</param>
    /// <param name="type">The type of the item.</param>
    /// <returns>A string key used to get and store items of this type.</returns>
    private string GetInventoryItemKey(string category, string type)
    {
        return string.Format(InventoryKeyFormat, category, type);
    }

    /// <summary>
    /// Returns the number of items of the given type currently in inventory.
    /// </summary>
    /// <param name="category">The category of the item.</param>
    /// <param name="type">The type of the item.</param>
    /// <returns>The number of items of the given type currently in inventory.</returns>
    public int GetInventoryItemCount(string category, string type)
    {
        int count = 0;
        string key = GetInventoryItemKey(category, type);
        if (_inventory.ContainsKey(key))
        {
            count = _inventory[key].count;
        }

        return count;
    }

    /// <summary>
    /// Increments (positive value) or Decrements (negative value) the number of items of the given type in inventory.
    /// </summary>
    /// <param name="category">The category of the item.</param>
    /// <param name="type">The type of the item.</param>
    /// <param name="delta">The amount by which to decrement the number of items of the given type in inventory.</param>
    public void ModifyInventoryItemCount(string category, string type, int delta)
    {
        string key = GetInventoryItemKey(category, type);
        InventoryItemData itemData = null;
        // The first change creates the item even when delta is negative. That item is then stored
        // with count 0.
        if (!_inventory.TryGetValue(key, out itemData))
        {
            itemData = new InventoryItemData();
            itemData.category = category;
            itemData.type = type;
            _inventory[key] = itemData;
        }
        // The count is clamped at zero: 2 with delta -5 gives 0. The addition itself is unchecked,
        // so a huge positive delta can wrap negative and then clamp to 0.
        itemData.count = Math.Max(0, itemData.count + delta);
    }

    /// <summary>
    /// Returns whether a given item set has ever recorded to be seeded in the inventory of the player.
    /// </summary>
    /// <param name="category">The category of the item.</param>
    /// <param name="type">The type of the item.</param>
    /// <returns>Whether a given item set has ever recorded to be seeded in the inventory of the player</returns>
    public bool GetInventoryItemSeeded(string category, string type)
    {
        bool seeded = false;
        string key = GetInventoryItemKey(category, type);
        InventoryItemData itemData = null;
        if (_inventory.TryGetValue(key, out itemData))
        {
            seeded = itemData.seeded;
        }
        return seeded;
    }

    /// <summary>
    /// Records the given item set as seeded in the inventory of the player.
    /// Should only be called once for each item, and only when for the very first level we are seeding.
    /// </summary>
    /// <param name="category">The category of the item.</param>
    /// <param name="type">The type of the item.</param>
    public void RecordInventoryItemSeeded(string category, string type)
    {
        string key = GetInventoryItemKey(category, type);
        InventoryItemData itemData = null;
        // Only existing items are marked. For an item that was never modified, nothing is
        // recorded, yet Save is still flagged.
        if (_inventory.TryGetValue(key, out itemData))
        {
            itemData.seeded = true;
        }
        Save();
    }

    /// <summary>
    /// Returns whether a given item set has ever recorded to be seeded in the inventory of the player for a specific levelDescriptiveName.
    /// </summary>
    /// <param name="category">The category of the item.</param>
    /// <param name="type">The type of the item.</param>
    /// <param name="levelDescriptiveName">The levelDescriptive Name of the level.</param>
    /// <returns>Whether a given item set has ever recorded to be seeded in the inventory of the player</returns>
    public bool GetInventoryItemExtraSeeded(string category, string type, string levelDescriptiveName)
    {
        bool seeded = false;
        string key = GetInventoryItemKey(category, type);
        InventoryItemData itemData = null;
        if (_inventory.TryGetValue(key, out itemData))
        {
            seeded = itemData.GetExtraSeeded(levelDescriptiveName);
        }
        return seeded;
    }

    /// <summary>
    /// Records the given item set as seeded in the inventory of the player for a specific levelDescriptiveName.
    /// Should only be called once for each item, and only when for the very first level we are seeding.
    /// </summary>
    /// <param name="category">The category of the item.</param>
    /// <param name="type">The type of the item.</param>
    /// <param name="levelDescriptiveName">The levelDescriptive Name of the level.</param>
    public void RecordInventoryItemExtraSeeded(string category, string type, string levelDescriptiveName)
    {
        string key = GetInventoryItemKey(category, type);
        InventoryItemData itemData = null;
        // As with RecordInventoryItemSeeded, an item missing from inventory gets no record.
        if (_inventory.TryGetValue(key, out itemData))
        {
            itemData.RecordExtraSeeded(levelDescriptiveName);
        }
        Save();
    }
    #endregion Inventory System


    #region Statistical Data

    /// <summary>
    /// Determines if user has monetized.
    /// </summary>
    /// <returns>True if user has monetized, false otherwise.</returns>
    public bool GetIsMonetizer()
    {
        return _persistedData.isMonetizer;
    }

    /// <summary>
    /// Determines if user has bought life packs.
    /// </summary>
    /// <returns>True if user has bought life packs, false otherwise.</returns>
    public bool GetBoughtLifePacks()
    {
        return _persistedData.boughtLifePacks;
    }

    /// <summary>
    /// Determines if user has purchased the POL pack of extra launches.
    /// </summary>
    /// <returns>True if the pack has been purchased.</returns>
    public bool GetBoughtPOLPurchase()
    {
        return _persistedData.boughtPOLExtraBalls;
    }

    /// <summary>
    /// Records that the user has monetized.
    /// </summary>
    public void RecordUserHasMonetized()
    {
        // These purchase flags do not call Save. They persist only when another change triggers a
        // write.
        _persistedData.isMonetizer = true;        
    }
    
    public void RecordLifePacksPurchase()
    {
        _persistedData.boughtLifePacks = true;        
    }

    public void RecordPOLPurchase()
    {
        _persistedData.boughtPOLExtraBalls = true;
    }

    /// <summary>
    /// Returns whether the player has sent an FB request.
    /// </summary>
    /// <returns>true if the player has sent an FB request</returns>
    public bool GetHasSentFBRequest()
    {
        return _persistedData.hasSentFBRequest;
    }

    /// <summary>
    /// Records the user has sent a facebook request.
    /// </summary>
    public void RecordUserHasSentFBRequest()
    {
        _persistedData.hasSentFBRequest = true;
        MetricsManager.telemetry_fbs = true;
    }
    
    /// <summary>
    /// Returns the ID of the player.
    /// </summary>
    /// <returns>The ID of the player.</returns>
    public string GetPlayerID()
    {
        return _persistedData.playerID;
    }
    
    /// <summary>
    /// Increments the round id, then returns the new RoundID. Should only be called once per level when it is Won.
    /// </summary>
    /// <returns>The new RoundID for the given level.</returns>
    public int IncrementRoundIDAndSave()
    {
        // The write is only scheduled, so the ID is returned before it reaches disk.
        _persistedData.roundID++;
        Save();
        return _persistedData.roundID;
    }


    /// <summary>
    /// Gets number of stars earned.
    /// </summary>
    /// <returns>The number of stars earned.</returns>
    public int GetTotalStars()
    {
        int totalStars = 0;
        // Sums the best stars over every cached level, including entries created by lost lives or
        // unlocks.
        foreach (PersistedLevelData level in _levelsData.Values)
        {
            totalStars += level.maxStars;
        }

        return totalStars;
    }

    /// <summary>
    /// Records the max level played.
    /// </summary>
    /// <param name="maxLevelPlayed">Max level played.</param>
    public void RecordMaxLevelPlayed(int maxLevelPlayed)
    {
        // Overwrites the stored value, even with a lower one.
        _persistedData.maxLevelPlayed = maxLevelPlayed;
    }

    /// <summary>
    /// Gets the max level playsed.
    /// </summary>
    /// <returns>The max level playsed.</returns>
    public int GetMaxLevelPlayed()
    {
        return _persistedData.maxLevelPlayed;
    }

    #endregion

	// we are using a public web service now to load our player manager date
    // so the user does not need to login to Facebook prior to loading player manager
    // ie: when they aren't connected to the internet.
    private bool CanDoOnlineTasks()
    {
        // Always true, so every online save and sanity check runs even without a login or a
        // connection.
        return true;
    }
    
    /// <summary>
    /// Gets the Player's Facebook ID
    /// </summary>
    /// <returns>The Player's Facebook ID</returns>
    public string GetFBID()
    {
        return _persistedData.playerFBID;
    }
    
    /// <summary>
    /// Sets the Player's Facebook ID
    /// </summary>
    public void SetFBID(string fbid)
    {
        // Save is only triggered when the ID actually changes.
        if (_persistedData.playerFBID != fbid)
        {
            _persistedData.playerFBID = fbid;
            
            // This should be infrequent enough to save when called.
            Save();
        }
    }
    
    /// <summary>
    /// Returns whether Extra Ball Boost is enabled
    /// </summary>
    /// <returns>Whether Extra Ball Boost is enabled</returns>
    public bool GetExtraBallBoostEnabled()
    {
        return _persistedData.extraBallBoostEnabled;
    }
    
    /// <summary>
    /// Enables Extra Ball Boost.
    /// </summary>
    public void EnableExtraBallBoost()
    {
        _persistedData.extraBallBoostEnabled = true;
        
        Save();
    }
    
    /// <summary>
    /// Gets count for boosts used.
    /// </summary>
    /// <returns>The count of boosts used.</returns>
    public int GetBoostsUsedCount()
    {
        return _persistedData.boostsUsedCount;
    }
    
    /// <summary>
    /// Increments boosts used count.
    /// </summary>
    public void IncrementBoostsUsedCount()
    {
        // Neither boost counter change calls Save. They persist with the next write triggered
        // elsewhere.
        _persistedData.boostsUsedCount++;
    }
    
    /// <summary>
    /// Decrements boosts used count.
    /// </summary>
    public void DecrementBoostsUsedCount()
    {
        _persistedData.boostsUsedCount--;
    }
    
    /// <summary>
    /// Gets the life reward.
    /// </summary>
    /// <returns>The life reward.</returns>
    public int GetLifeReward()
    {
        return _persistedData.lifeReward;
    }
    
    /// <summary>
    /// Sets the life reward.
    /// </summary>
    /// <param name="lifeReward">Life reward.</param>
    public void SetLifeReward(int lifeReward)
    {
        _persistedData.lifeReward = lifeReward;
        Save();
    }

    /// <summary>
    /// Returns whether the player has completed all the available content. Should stay true even if new levels have been added.
    /// </summary>
    /// <returns>Returns whether the player has completed all the available content</returns>
    public bool HasCompletedAllAvailableContent()
    {
        return _persistedData.hasCompletedAllAvailableContent;
    }

    /// <summary>
    /// sets whether the player has completed all the available content.
    /// </summary>
    /// <param name="val">Whether the player has completed all the available content</param>
    public void SetHasCompletedAllAvailableContent(bool val)
    {
        // Does not call Save, so the flag persists with the next write.
        _persistedData.hasCompletedAllAvailableContent = val;
    }

    /// <summary>
    /// Migrate builds "V{old}ToV{new}User" and parses it against these names, so a missing
    /// combination makes Enum.Parse throw. Telemetry stores the int value, so reordering changes
    /// what gets reported.
    /// </summary>
    public enum MIGRATION_STATUS {
        MigrationFailed,
        NewUser,
        V2ToV3User,
        ExistingUser,
        V3ToV4User,
        V2ToV4User,
        V4ToV5User,
        V3ToV5User,
        V2ToV5User
    }
}
