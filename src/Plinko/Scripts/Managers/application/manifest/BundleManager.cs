/*
 * Reads the tunables' "bundles" object into one BundleInfo per key, and downloads each bundle's
 * manifest, metamap and levels files through one coroutine working a sorted queue. Tunables are
 * processed at Awake from cache and again on each later load. A new or changed version queues all
 * three files, and if re-sorting puts a different entry at the head, the in-flight download is
 * stopped. The coroutine takes the head, tries it up to three times, then removes it. Success
 * callbacks store the manifest, map scene names to keys, set availability flags and raise events
 * that callers query or use to load metamap scenes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/**
 * Download and manage asset bundles
 */
public class BundleManager : MonoBehaviour {

    // Constants -----------------------------------------------
    public const string StaticInstanceName = "_PeggleBundleManager";
    /// <summary>
    /// Produces the base URL, which Awake makes end in '/', followed by "bundles/" and the file
    /// name.
    /// </summary>
    private const string DownloadURLFormat = "{0}bundles/{1}";

    /// <summary>
    /// Counts the first attempt: a file is requested at most three times before its queue entry is
    /// dropped and OnBundleDownloadFailure fires.
    /// </summary>
    private const int MaxDownloadAttempts = 3;

    private const string KeyBundles = "bundles";
    private const string KeyBundleVersion = "bundleVersion";
    private const string KeyAppMinVersion = "appMinVersion";
    private const string KeyManifest = "manifest";
    private const string KeyLevels = "levels";
    private const string KeyMetamap = "metamap";

    /// <summary>
    /// Seconds DownloadCoroutine waits before re-checking the network when the queue head may only
    /// download over a local area network.
    /// </summary>
    private const float AutoDownloadCheckTime = 5;

    /// <summary>
    /// Added only to Manifest entries in the sort, so every manifest sorts before other files
    /// unless queue priorities differ by more than 1000.
    /// </summary>
    private const int ManifestDownloadPriority = -1000;
    /// <summary>
    /// Given to a bundle asked for through PrioritizeBundleDownload; SortDownloadsComparer shows
    /// where that lands relative to other bundles' manifests.
    /// </summary>
    private const int HighDownloadPriority = -100;

    // Static fields -------------------------------------------
    private static BundleManager _instance;

    /// <summary>
    /// While false, QueueDownload, PrioritizeBundleDownload and PreemptBundleDownload return at
    /// once, so nothing is queued or downloaded.
    /// </summary>
    private static bool BundleDownloadEnabled = false;

    // Fields --------------------------------------------------
    /*!
     * The base URL for all bundles
     */
    private string _baseURL;
    /*!
     * Whether there are downloads in progress
     */
    private bool _downloading = false;
    /*!
     * The download that's currently progress
     */
    private WWW _currentDownload = null;
    /*!
     * List of bundles we plan to download
     */
    private List<DownloadInfo> _downloadQueue = new List<DownloadInfo>();
    /*!
     * The bundle information by key
     */
    private Dictionary<string, BundleInfo> _bundlesInfo = new Dictionary<string, BundleInfo>();
    /*!
     * The bundles that we've downloaded, indexed by their full URL
     */
    private Dictionary<string, AssetBundle> _bundles = new Dictionary<string, AssetBundle>();
    /*!
     * The map of level name to key
     */
    private Dictionary<string, string> _levelToBundleKeyMap = new Dictionary<string, string>();

    /// <summary>
    /// Cleared while ProcessJson queues a batch, so StartDownloads cannot begin on the first queued
    /// item before the queue is sorted; ProcessJson starts downloads itself at the end.
    /// </summary>
    private bool _canStartDownloads = true;

    // Events --------------------------------------------------
    /*!
     * Raised when a bundle of data has been downloaded. This event sends the key and the manifest
     */
    public event Action<string, BundleManifest> OnManifestDownloaded;
    /*!
     * Raised when the levels bundle has been downloaded. This event sends the key
     */
    public event Action<string> OnLevelsDownloaded;
    /*!
     * Raised when the metamap file has been downloaded. This event sends the key
     */
    public event Action<string> OnMetamapDownloaded;
    /*!
     * Raised after the metamap has been downloaded, and the scene has been loaded additively. This event sends the key and the scene name
     */
    public event Action<string, string> OnMetamapLoaded;
    /*!
     * Raised if a bundle has failed to download completely
     */
    public event Action<string> OnBundleDownloadFailure;

    // Methods -------------------------------------------------
    public static BundleManager GetInstance() {
        // Created on first use on a new GameObject that survives scene loads; AddComponent runs
        // Awake before returning.
        if (_instance == null) {
            GameObject staticGameObject = new GameObject (StaticInstanceName);
            GameObject.DontDestroyOnLoad (staticGameObject);

            _instance = staticGameObject.AddComponent<BundleManager>();
        }
        return _instance;
    }

    private void Awake() {
        // Emptying the cache at startup means each launch fetches bundles again instead of reusing
        // cache entries from earlier runs.
        Caching.CleanCache(); // Get rid of any old content

        _baseURL = ServerTunablesManager.GetBaseURL();
        if (!_baseURL.EndsWith("/")) { // Make sure we have the trailing '/'
            _baseURL += "/";
        }

        // Subscribing first means every later tunables load re-runs the same processing; the
        // cached pass below may find no "bundles" object and do nothing.
        SharedManagers.serverTunablesManager.OnTunablesLoaded += LoadBundlesInfoFromServerTunables;
        LoadBundlesInfoFromServerTunables(ServerTunablesManager.TunablesSource.Cache); // Load the info we have
    }

    private void LoadBundlesInfoFromServerTunables(ServerTunablesManager.TunablesSource source) {
        // The source is ignored, so cached and fresh tunables take the same path; a missing
        // "bundles" object leaves entries and queue untouched.
        Dictionary<string, object> bundlesInfo = ServerTunablesManager.QueryObject(KeyBundles);
        if (bundlesInfo != null) {
            // Process what we have so far
            ProcessJson(bundlesInfo);
        }
    }

    private void ProcessJson(Dictionary<string, object> bundlesInfo) {
        // Each QueueDownload call in the loop would otherwise start the coroutine on an unsorted
        // queue.
        _canStartDownloads = false;

        int bundleIndex = 0;

        DownloadInfo preemptedDownload = null;
        // Remembers the in-flight entry, which is the queue head while downloading, so it is
        // interrupted only if sorting puts something else in front.
        if (_currentDownload != null && _downloading && _downloadQueue.Count > 0) {
            preemptedDownload = _downloadQueue[0];
        }

        foreach (var bundlePair in bundlesInfo) {
            BundleInfo bundleInfo = null;
            bool bundleHasBeenUpdated = false;
            try {
                string bundleInfoKey = bundlePair.Key;

                // Entries are created once per key and then updated in place, so queued
                // DownloadInfo entries keep pointing at the current data.
                if (!_bundlesInfo.TryGetValue(bundleInfoKey, out bundleInfo)) {
                    bundleInfo = new BundleInfo();
                    bundleInfo.key = bundleInfoKey;
                    _bundlesInfo.Add(bundleInfoKey, bundleInfo);
                }

                // A missing key or wrong value type throws; the catch logs and skips this key, and
                // an entry added above stays in _bundlesInfo with only the fields set before the
                // throw.
                Dictionary<string, object> bundleValues = ((Dictionary<string, object>)bundlePair.Value);

                bundleInfo.manifestFile = (string)bundleValues[KeyManifest];
                bundleInfo.levelsFile = (string)bundleValues[KeyLevels];
                bundleInfo.metamapFile = (string)bundleValues[KeyMetamap];
                int bundleVersion = Convert.ToInt32(bundleValues[KeyBundleVersion]);
                // Example: stored version 3 and tunables 4, or stored -1 on first sight, count as
                // updated; 3 and 3 leave the entry and its downloaded data alone.
                bundleHasBeenUpdated = bundleInfo.bundleVersion < 0 || bundleVersion != bundleInfo.bundleVersion;
                bundleInfo.bundleVersion = bundleVersion;
                bundleInfo.appMinVersion = (string)bundleValues[KeyAppMinVersion];

                if (bundleHasBeenUpdated) {
                    // Clearing these makes callers treat the bundle as not downloaded until the
                    // new version's success callbacks set them again.
                    bundleInfo.manifest = null;
                    bundleInfo.levelsAvailable = false;
                    bundleInfo.metamapAvailable = false;

                    // Priority is the position among updated bundles in this enumeration: first 0,
                    // next 1. Metamap and levels are not ensured here, so they wait for a local
                    // area network.
                    QueueBundleDownload(bundleInfo, bundleIndex, false);
                    bundleIndex++;
                }
            } catch (Exception e) {
                Debug.LogError("Unable to parse bundle info from tunables data: " + bundlePair.Key);
                Debug.LogException(e);
                bundleInfo = null;
            }
        }

        // If the head is still the same key and type the running download continues; otherwise it
        // is stopped, stays queued and later restarts from its first attempt.
        SortDownloads();
        if (preemptedDownload != null && _downloadQueue.Count > 0) {
            if (_downloadQueue[0].bundleInfo.key != preemptedDownload.bundleInfo.key || _downloadQueue[0].type != preemptedDownload.type) {
                SuspendDownload();
            }
        }

        _canStartDownloads = true;
        StartDownloads();
    }
        
    private void QueueBundleDownload(BundleInfo bundleInfo, int priority, bool ensureDownload) {
        // The manifest is always ensured, so it downloads on any network; metamap and levels
        // follow the caller's flag.
        QueueDownload(bundleInfo, DownloadInfo.DownloadType.Manifest, priority, true);
        QueueDownload(bundleInfo, DownloadInfo.DownloadType.Metamap, priority, ensureDownload);
        QueueDownload(bundleInfo, DownloadInfo.DownloadType.Levels, priority, ensureDownload);
    }

    private void QueueDownload(BundleInfo bundleInfo, DownloadInfo.DownloadType type, int priority, bool ensureDownload) {
        if (!BundleDownloadEnabled) {
            return;
        }

        bool isNewInfo = true;
        int downloadCount = _downloadQueue.Count; // Cache for safety
        for (int i = 0; i < downloadCount; i++) {
            DownloadInfo downloadInfo = _downloadQueue[i];
            // One entry per key and type. Callers pass objects from _bundlesInfo, which are
            // updated in place, so an existing entry references the same object, compares versions
            // equal and returns here, keeping its old priority and flag and skipping
            // StartDownloads.
            if (downloadInfo.bundleInfo.key == bundleInfo.key && downloadInfo.type == type) {
                if (downloadInfo.bundleInfo.bundleVersion >= bundleInfo.bundleVersion) {
                    return;
                }

                // A replaced entry keeps its place and priority; the queue is not re-sorted here.
                downloadInfo.bundleInfo = bundleInfo;
                downloadInfo.ensureDownload = ensureDownload;
                isNewInfo = false;
                break;
            }
        }
    
        if (isNewInfo) {
            DownloadInfo downloadInfo = new DownloadInfo();
            downloadInfo.bundleInfo = bundleInfo;
            downloadInfo.type = type;
            downloadInfo.ensureDownload = ensureDownload;
            downloadInfo.priority = priority;
            _downloadQueue.Add(downloadInfo);
        }

        // New entries are appended at the end, and a running coroutine reaches them in current
        // list order.
        StartDownloads();
    }

    private void StartDownloads() {
        // DownloadCoroutine sets _downloading before its first yield, and StartCoroutine runs it
        // up to that yield immediately, so an immediate second call sees it running.
        if (_canStartDownloads && !_downloading && _downloadQueue.Count > 0) {
            StartCoroutine(DownloadCoroutine());
        }
    }

    private void SortDownloads() {
        // List.Sort is not stable, so entries that compare equal may swap order.
        _downloadQueue.Sort(SortDownloadsComparer);
    }

    private int SortDownloadsComparer(DownloadInfo a, DownloadInfo b) {
        // Example: bundle B prioritized while A sits at 0 gives B manifest -1100, A manifest
        // -1000, B metamap and levels -100, A's 0, so B's manifest, then A's manifest, then B's
        // files, then A's.
        int aPriority = (a.type == DownloadInfo.DownloadType.Manifest ? ManifestDownloadPriority : 0) + a.priority;
        int bPriority = (b.type == DownloadInfo.DownloadType.Manifest ? ManifestDownloadPriority : 0) + b.priority;

        if (aPriority < bPriority) {
            return -1;
        } else if (aPriority > bPriority) {
            return 1;
        }

        // Ties fall back to enum order, so one bundle's manifest precedes its metamap, which
        // precedes its levels.
        int aType = (int)a.type;
        int bType = (int)b.type;

        if (aType < bType) {
            return -1;
        } else if (aType > bType) {
            return 1;
        }

        return 0;
    }

    /*!
     * Prioritize the given bundle for downloads
     */
    public void PrioritizeBundleDownload(string key) {
        if (!BundleDownloadEnabled) {
            return;
        }

        BundleInfo info = null;
        if (_bundlesInfo.TryGetValue(key, out info)) {
            // Does nothing for an unknown key or when the manifest and both files are already
            // present.
            if (info.manifest == null || !info.metamapAvailable || !info.levelsAvailable) {
                // With an empty queue all three files are queued at high priority, even ones
                // already present; the first call starts the coroutine.
                if (_downloadQueue.Count == 0) {
                    QueueDownload(info, DownloadInfo.DownloadType.Manifest, HighDownloadPriority, true);
                    QueueDownload(info, DownloadInfo.DownloadType.Metamap, HighDownloadPriority, true);
                    QueueDownload(info, DownloadInfo.DownloadType.Levels, HighDownloadPriority, true);
                } else {
                    // Otherwise only entries already queued for this key are raised; a file with
                    // no queue entry is not added.
                    PreemptBundleDownload(info);
                }
            }
        }
    }

    private void PreemptBundleDownload(BundleInfo bundleInfo) {
        if (!BundleDownloadEnabled) {
            return;
        }

        // Stopping first lets the coroutine restart on the re-sorted head; the interrupted entry
        // stays queued and starts over later.
        SuspendDownload();

        int downloadCount = _downloadQueue.Count; // Cache for safety
        for (int i = 0; i < downloadCount; i++) {
            DownloadInfo downloadInfo = _downloadQueue[i];
            if (downloadInfo.bundleInfo.key == bundleInfo.key) {
                downloadInfo.priority = HighDownloadPriority;
                downloadInfo.ensureDownload = true;
            }
        }

        SortDownloads();
        // Started directly, bypassing the _canStartDownloads and _downloading checks;
        // SuspendDownload has already cleared _downloading and stopped all coroutines.
        StartCoroutine(DownloadCoroutine());
    }

    private void UnloadAssetBundle(string url) {
        AssetBundle assetBundle = null;
        if (_bundles.TryGetValue(url, out assetBundle)) {
            // Unload(true) also destroys every object loaded from the bundle, including a manifest
            // taken from its main asset.
            assetBundle.Unload(true);
            Destroy(assetBundle);
            _bundles.Remove(url);
        }
    }

    private string GenerateDownloadURL(string file) {
        // Example: a base URL ending in '/' and file "x" give the base followed by "bundles/x".
        return string.Format(DownloadURLFormat, _baseURL, file);
    }

    public bool CanAutoDownload() {
        // Only a local area network connection counts; carrier data or no connection returns
        // false.
        return Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork;
    }

    //// Coroutines -------------------

    private IEnumerator DownloadCoroutine() {
        _downloading = true;
        // The head is read, not removed, while it downloads, so IsDownloadingLevels and
        // ProcessJson can see what is in flight.
        while (_downloadQueue.Count > 0) {
            var downloadInfo = _downloadQueue[0];
            // Only the head is checked: if it is not ensured and the network is not a local area
            // one, every entry behind it waits too, re-checking every five seconds.
            if (downloadInfo.ensureDownload || CanAutoDownload()) {
                yield return StartCoroutine(DownloadFileCoroutine(downloadInfo));
                // Removed once the file finishes, whether it succeeded or used up its attempts.
                _downloadQueue.RemoveAt(0);
            } else {
                yield return new WaitForSeconds(AutoDownloadCheckTime);
            }
        }
        _downloading = false;
    }

    private IEnumerator DownloadFileCoroutine(DownloadInfo downloadInfo) {
        BundleInfo bundleInfo = downloadInfo.bundleInfo;

        string file = null;
        Action<string, AssetBundle> successCallback = null;
        switch (downloadInfo.type) {
            case DownloadInfo.DownloadType.Manifest:
                file = bundleInfo.manifestFile;
                successCallback = OnManifestDownloadSuccess;
                break;

            case DownloadInfo.DownloadType.Metamap:
                file = bundleInfo.metamapFile;
                successCallback = OnMetamapDownloadSuccess;
                break;

            case DownloadInfo.DownloadType.Levels:
                file = bundleInfo.levelsFile;
                successCallback = OnLevelsDownloadSuccess;
                break;
        }

        string url = GenerateDownloadURL(file);
        // Releases any bundle already held for this URL before requesting it again.
        UnloadAssetBundle(url);

        int attempts = 1;
        while (attempts <= MaxDownloadAttempts) {
            // The bundle version is the cache version, so a version change in tunables fetches a
            // new copy.
            _currentDownload = WWW.LoadFromCacheOrDownload(url, bundleInfo.bundleVersion);
            // Polls every half second rather than yielding the request, logging progress each
            // time.
            while (!_currentDownload.isDone) {
                Debug.Log("---------- Downloading " + _currentDownload.url + ", attempts=" + attempts + ", progress=" + _currentDownload.progress);
                yield return new WaitForSeconds(0.5f);
            }

            // Success ends the loop; three failures in a row end it with attempts at 4.
            if (ProcessDownload(_currentDownload, bundleInfo, attempts, successCallback)) {
                break;
            }

            attempts++;
        }

        _currentDownload = null;
    }

    private bool ProcessDownload(WWW download, BundleInfo bundleInfo, int attempts, Action<string, AssetBundle> successCallback) {
        bool success = false;
        UnloadAssetBundle(download.url);

        if (string.IsNullOrEmpty(download.error)) {
            Debug.Log("---------- Successfully downloaded " + download.url);
            AssetBundle assetBundle = download.assetBundle;
            // Stored by full URL so the next download of the same file can unload it first.
            _bundles[download.url] = assetBundle;

            if (successCallback != null) {
                successCallback(bundleInfo.key, assetBundle);
            }

            success = true;
        } else {
            var errorMessage = string.Format("---------- Error downloading {0}: {1}", download.url, download.error);

            // Example: failures on attempts 1 and 2 log warnings; the third logs an error and
            // raises OnBundleDownloadFailure once with the bundle key.
            if (attempts < MaxDownloadAttempts) {
                Debug.LogWarning(errorMessage);
            } else {
                Debug.LogError(errorMessage);

                if (OnBundleDownloadFailure != null) {
                    OnBundleDownloadFailure(bundleInfo.key);
                }
            }
        }

        return success;
    }

    private void OnManifestDownloadSuccess(string key, AssetBundle assetBundle) {
        BundleInfo bundleInfo = _bundlesInfo[key];

        // The bundle's main asset must be a BundleManifest, or the cast throws.
        bundleInfo.manifest = (BundleManifest)assetBundle.mainAsset;
        List<LevelInfo> levelInfos = bundleInfo.manifest.levelNames;

        int levelCount = levelInfos.Count; // Cache for safety
        for (int i = 0; i < levelCount; i++) {
            // A later manifest overwrites the key for a scene name already mapped, and names from
            // older versions are never removed.
            _levelToBundleKeyMap[levelInfos[i].sceneName] = key;
        }

        if (OnManifestDownloaded != null) {
            OnManifestDownloaded(key, bundleInfo.manifest);
        }
    }

    public void VisitAllManifests(Action<string, BundleManifest> callback) {
        // Bundles without a manifest, including ones reset by a version change, are skipped until
        // their manifest arrives.
        foreach (var bundleInfo in _bundlesInfo.Values) {
            if (bundleInfo.manifest != null) {
                callback(bundleInfo.key, bundleInfo.manifest);
            }
        }
    }

    public string GetBundleKeyForLevel(string sceneName) {
        string bundleKey = null;
        // Null for a scene name that no downloaded manifest lists.
        _levelToBundleKeyMap.TryGetValue(sceneName, out bundleKey);
        return bundleKey;
    }

    private void OnLevelsDownloadSuccess(string key, AssetBundle assetBundle) {
        BundleInfo bundleInfo = _bundlesInfo[key];
        bundleInfo.levelsAvailable = true;
        if (OnLevelsDownloaded != null) {
            OnLevelsDownloaded(key);
        }
    }

    public bool AreLevelsAvailable(string key) {
        // False for unknown keys as well as for bundles not yet downloaded or reset by a version
        // change.
        bool result = false;
        BundleInfo bundleInfo = null;
        if (_bundlesInfo.TryGetValue(key, out bundleInfo)) {
            result = bundleInfo.levelsAvailable;
        }
        return result;
    }

    private void OnMetamapDownloadSuccess(string key, AssetBundle assetBundle) {
        BundleInfo bundleInfo = _bundlesInfo[key];
        bundleInfo.metamapAvailable = true;
        if (OnMetamapDownloaded != null) {
            OnMetamapDownloaded(key);
        }
    }

    public bool IsMetamapAvailable(string key) {
        bool result = false;
        BundleInfo bundleInfo = null;
        if (_bundlesInfo.TryGetValue(key, out bundleInfo)) {
            result = bundleInfo.metamapAvailable;
        }
        return result;
    }

    public void LoadMetamapData(string key) {
        StartCoroutine(LoadMetamapDataCoroutine(key));
    }

    private IEnumerator LoadMetamapDataCoroutine(string key) {
        // Throws for an unknown key and needs the manifest, which names the scene; OnMetamapLoaded
        // fires only after the additive load completes.
        BundleInfo bundleInfo = _bundlesInfo[key];

        yield return Application.LoadLevelAdditiveAsync(bundleInfo.manifest.metamapScene);

        if (OnMetamapLoaded != null) {
            OnMetamapLoaded(key, bundleInfo.manifest.metamapScene);
        }
    }

    public void LoadAllMetamapData() {
        StartCoroutine(LoadAllMetamapDataCoroutine());
    }

    private IEnumerator LoadAllMetamapDataCoroutine() {
        // Scenes load one after another, each waiting for the previous additive load.
        foreach (var bundleInfo in _bundlesInfo.Values) {
            if (bundleInfo.metamapAvailable) {
                yield return StartCoroutine(LoadMetamapDataCoroutine(bundleInfo.key));
            }
        }
    }

    public bool IsDownloadingLevels(string key) {
        // True only while this key's levels file is the entry in flight, not while it waits in the
        // queue.
        var isDownloading = (_downloading && _downloadQueue.Count > 0 && _downloadQueue[0].bundleInfo.key == key && _downloadQueue[0].type == DownloadInfo.DownloadType.Levels);
        return isDownloading;
    }

    public void SuspendDownload() {
        // Stops every coroutine on this component, including metamap scene loads in progress, not
        // just the download.
        StopAllCoroutines();
        _downloading = false;
        if (_currentDownload != null) {
            // Disposing aborts the current request; the queue is untouched, so its head downloads
            // again from the first attempt.
            _currentDownload.Dispose();
            _currentDownload = null;
        }
    }
}
