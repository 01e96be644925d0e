using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The level list can grow at runtime as bundle manifests insert levels. A series is a contiguous
/// run of entries that share a non-empty seriesID.
/// </summary>
public class LevelManager : MonoBehaviour {

	/// <summary>
	/// This is static, so it survives scene loads. A value of -1 means no series dialog has been
	/// seen yet.
	/// </summary>
	private static int _maxLevelDialogShowedInSeries = -1;
	
	private const float PostBundleDownloadDelay = 0.1f;
	
	public static bool IsMetamapActiveScene() {	
		return Application.loadedLevelName == "metamap";
	}

	public GameObject loadingSpinnerPrefab;

	public List<LevelInfo> levelNames;
	private int _currentLevelIndex = -1;

	private int _currentLevelSeriesIndex = -1;
	private int _seriesLevelCount = 0;
	private string _waitingToLoadScene;
	public CrewGateDefinition[] crewGateLevels;
	
	public List<MasterDialogData> endOfGameDialogList;
	
	private string _waitingToLoadBundleKey;
	private int _currentLevelNumber = -1;
	private LoadingSpinner _loadingSpinner;
	
	void Awake () {
		// This computes the indices for the scene that is current at startup. The argument is not
		// used.
		OnLevelWasLoaded(-1);
		BundleManager bundleManager = SharedManagers.bundleManager;
		bundleManager.OnManifestDownloaded += OnManifestDownloaded;
		bundleManager.OnLevelsDownloaded += OnLevelsDownloaded;
		// This replays manifests that have already downloaded, while the event above handles the
		// ones that arrive later.
		bundleManager.VisitAllManifests(OnManifestDownloaded);
		
		GameObject spinnerInstance = (GameObject)Instantiate(loadingSpinnerPrefab);
		Transform spinnerTransform = spinnerInstance.transform;
		Vector3 oldLocalPosition = spinnerTransform.localPosition;
		// Changing the parent keeps the world position, so the prefab's local position is saved
		// and then restored.
		spinnerTransform.parent = transform;
		spinnerTransform.localPosition = oldLocalPosition;
		spinnerTransform.localScale = Vector3.one;
		_loadingSpinner = spinnerInstance.GetComponent<LoadingSpinner>();
	}
 
	void OnLevelWasLoaded(int unityLevelIndex) {
		InitIndicies();
		if( Managers.InstanceInitialized() )
		{
			Managers.masterDialogManager.OnMasterDialogsComplete += OnMasterDialogsComplete;
		}
	}
	
	void OnDestroy () {
		BundleManager bundleManager = SharedManagers.bundleManager;
		bundleManager.OnManifestDownloaded -= OnManifestDownloaded;
		bundleManager.OnLevelsDownloaded -= OnLevelsDownloaded;
	}

	/// <summary>
	/// New levels go right after insertLevelsAfter, or at the end if that scene is not found. For
	/// example, [a,b,c] with [x,y] after "b" becomes [a,b,x,y,c].
	/// </summary>
	void OnManifestDownloaded (string key, BundleManifest manifest) {
		if (manifest.levelNames != null && manifest.levelNames.Count > 0) {
			int index = GetLevelIndex(manifest.insertLevelsAfter);
			if (index >= 0) {
				++index;
			} else {
				index = levelNames.Count;
			}
			levelNames.InsertRange(index, manifest.levelNames);
		}
	}
	
	public int GetLevelIndex (string sceneName) {
		int result = -1;
		int levelCount = levelNames.Count;
		for (int i = 0; i < levelCount; i++) {
			LevelInfo level = levelNames[i];
			if (level.sceneName == sceneName) {
				result = i;
				break;
			}
		}
		return result;
	}
	
	public string GetLevelSceneName (int index) {
		return levelNames[index].sceneName;
	}

	/// <summary>
	/// If the scene is not in the list, both indices become -1. For seriesIDs [null,S,S,S,null] at
	/// index 2, the first entry in the series is 1, the series index is 1 and the count is 3.
	/// </summary>
	private void InitIndicies() {
		string currentLevelName = Application.loadedLevelName;

		// Reset indices
		_currentLevelIndex = levelNames.FindIndex(x => x.sceneName.Equals(currentLevelName));
		_currentLevelSeriesIndex = -1;
		if (_currentLevelIndex >= 0) {
			LevelInfo currentLevel = levelNames[_currentLevelIndex];
			if (!string.IsNullOrEmpty(currentLevel.seriesID)) {
				// Find the first level in series (note, must be contiguous):
				int firstInSeriesIndex = _currentLevelIndex;
				for (int i = _currentLevelIndex; i >= 0; i--) {
					if (levelNames[i].seriesID == currentLevel.seriesID) {
						firstInSeriesIndex = i;
					} else {
						break;
					}
				}
				_currentLevelSeriesIndex = _currentLevelIndex - firstInSeriesIndex;
				
				// Count the number of levels in series:
				_seriesLevelCount = 0;
				int levelNamesCount = levelNames.Count;
				for (int i = firstInSeriesIndex; i < levelNamesCount; i++) {
					if (levelNames[i].seriesID == currentLevel.seriesID) {
						_seriesLevelCount++;
					} else {
						break;
					}
				}
			}
		}
		// This must be done last, after _currentLevelSeriesIndex has been calculated:
		CalculateCurrentLevelNumber();
	}
	
	public LevelInfo GetLevelInfo(int levelNumber) {
		return levelNames[levelNumber];
	}
	
	// Amount of levels completed:
	public int GetCurrentLevelIndex () {
		return _currentLevelIndex;
	}
	
	// Nth level played:
	public int GetCurrentLevelNumber() {
		return _currentLevelNumber;
	}
	
	// Amount of levels available:
	public int GetUnlockedLevelNumber() {
		int maxPlayedLevelIndex = PersistedDataManager.instance.GetMaxLevelPlayed() - 1;
		// Since the max level was already unlocked, as well as all previous levels, we find that level's number.
		return CalculateLevelNumber(maxPlayedLevelIndex);
	}
	
	/// <summary>
	/// Each series counts as a single level. For seriesIDs [null,S,S,S,null], index 4 gives 4-2=2.
	/// An index of -1 returns -1.
	/// </summary>
	private int CalculateLevelNumber (int index) {
		int result = index;
		string prevSeriesID = null;
		for (int i = 0; i <= index; i++) {
			string seriesID = levelNames[i].seriesID;
			if (prevSeriesID == seriesID && !string.IsNullOrEmpty(prevSeriesID)) {
				result--;
			}
			prevSeriesID = seriesID;
		}
		return result;
	}
	
	private void CalculateCurrentLevelNumber() {
		_currentLevelNumber = CalculateLevelNumber(_currentLevelIndex);
	}
	
	// When on crew gate level, pass atCrewGate = true
	public int GetLevelNumberOfNextSeries(bool atCrewGate) {
		return CalculateLevelNumber(GetIndexOfNextSeries(atCrewGate));
	}
	/// <summary>
	/// The start index must be 0 or more, or the list lookup throws. The loop skips levels outside
	/// any series and clamps to the last index.
	/// </summary>
	private int GetIndexOfNextSeries(bool atCrewGate) {
		// A level is completed if it was the current level when the level ended / before player advanced past crew gate:
		int offset = atCrewGate ? 0 : -1;
		int nextLevelIndex = PersistedDataManager.instance.GetMaxLevelPlayed() + offset;
		// Remember max index won't be max if in next series, we should just want to show the current series or the one after that max
		int numOfLevels = levelNames.Count;
		while (nextLevelIndex < numOfLevels && string.IsNullOrEmpty(levelNames[nextLevelIndex].seriesID))
		{
			nextLevelIndex++;  // increment e.g. to 2 if we've passed nothing and the first level is not a series, looking for 1st level in next series
		}
		if (nextLevelIndex >= numOfLevels) {
			nextLevelIndex = numOfLevels - 1; // set to max if we've hit the end
		}
		return nextLevelIndex;
	}

	/// <summary>
	/// This returns null past the last level, and LoadNextLevel then does nothing.
	/// </summary>
	public string GetNextLevelSceneName()
	{
		int index = GetCurrentLevelIndex() + 1;
		if (index >= levelNames.Count)
		{
			return null;
		}
		return levelNames[index].sceneName;
	}

	public void LoadNextLevel()
	{
		string name = GetNextLevelSceneName();
		if (name != null)
		{
			LoadLevel(name, true);
		}
	}

	public void ReloadCurrentLevel()
	{
		int currentLevelIndex = GetCurrentLevelIndex();
		string name = levelNames[currentLevelIndex].sceneName;
		LoadLevel(name, true);
	}
	
	/// <summary>
	/// A level with no bundle key always counts as available.
	/// </summary>
	public bool IsLevelAvailable (string name) {
		BundleManager bundleManager = SharedManagers.bundleManager;
		string bundleKey = bundleManager.GetBundleKeyForLevel(name);
		return string.IsNullOrEmpty(bundleKey) || bundleManager.AreLevelsAvailable(bundleKey);
	}
	
	public bool HasCompletedLevel (string sceneName) {
		return PersistedDataManager.instance.GetLevelMaxScore(sceneName) > 0;
	}
	
	public bool HasCompletedLastLevel () {
		string lastLevelName = levelNames[levelNames.Count - 1].sceneName;
		return HasCompletedLevel(lastLevelName);
	}
	
	public bool IsFirstAttemptAtCurrentLevel() {
		string currentLevelName = Application.loadedLevelName;
		PersistedDataManager storage = PersistedDataManager.instance;
		return (storage.GetLevelMaxScore(currentLevelName) == 0) && (storage.GetLivesLostOnLevel(currentLevelName) == 0);
	}
	
	/// <summary>
	/// The result is Application.isLoadingLevel read right after the transition starts. It is false
	/// while a bundle download is pending.
	/// </summary>
	public bool LoadLevel (string name, bool allowLoadMidSeries = false) {
		AdsMissionControl adsMission = SharedManagers.adsMissionControl;
		adsMission.ResetCap(AdsMissionControl.AdsServingLocation.PointOfLose); // to calc max amount of ads users can see on fail level
		adsMission.ResetCap(AdsMissionControl.AdsServingLocation.PreLevelStart); // to set max amt of ads shown once user clicks regen w/ ads

		bool result = false;
		
		// If attempting to load a level which is a part of a series that's already played, load the first level in the series instead.
		if (!allowLoadMidSeries && SharedManagers.levelManager.isLevelInSeries(name)) {
			name = SharedManagers.levelManager.GetFirstLevelInSeries(name);
		}
		
		BundleManager bundleManager = SharedManagers.bundleManager;
		string bundleKey = bundleManager.GetBundleKeyForLevel(name);
		
		// Only one pending load is kept, so a later call overwrites an earlier one.
		if (!string.IsNullOrEmpty(bundleKey) && !bundleManager.AreLevelsAvailable(bundleKey)) {
			_waitingToLoadScene = name;
			_waitingToLoadBundleKey = bundleKey;
			bundleManager.PrioritizeBundleDownload(bundleKey);
		} else {
			DoSceneLoad(name);
			result = Application.isLoadingLevel;
		}
		
		return result;
	}
	
	public void DoSceneLoad (string sceneName) {
		// The scene load starts only from the spinner's transition callback.
		_loadingSpinner.DoTransitionIn(() => Application.LoadLevelAsync(sceneName));
	}

	private void OnLevelsDownloaded (string key)
	{
		// Only the awaited bundle triggers the load, and clearing the fields makes it fire once.
		// The delayed load uses allowLoadMidSeries false.
		if (_waitingToLoadBundleKey == key) {
			StartCoroutine(DelayedLoadLevelCoroutine(_waitingToLoadScene));
			_waitingToLoadBundleKey = null;
			_waitingToLoadScene = null;
		}
	}
	
	/// <summary>
	/// If a level is bundled, you must first set which level you want to load before the bundle has downloaded.  When the bundle finishes downloading, the level will be automatically loaded.
	/// </summary>
	public void SetPendingBundleLevelLoad (string sceneName) {
		_waitingToLoadBundleKey = SharedManagers.bundleManager.GetBundleKeyForLevel(sceneName);
		_waitingToLoadScene = sceneName;
	}
	
	/// <summary>
	/// Wait a different amount of time when preloading from a bundle to ensure the load level transition happens in the middle of the three-dot animation.
	/// </summary>
	private IEnumerator DelayedLoadLevelCoroutine (string sceneName) {
		yield return new WaitForSeconds(PostBundleDownloadDelay);
		LoadLevel(sceneName);
	}

	public void LoadFirstLevelInSeries () {
		// Call this only while the current level is in a series. Otherwise the series index of -1
		// shifts the lookup one entry forward.
		DoSceneLoad(levelNames[_currentLevelIndex - _currentLevelSeriesIndex].sceneName);
	}

	public bool isLevelInSeries () {
		return (_currentLevelSeriesIndex >= 0);
	}
	
	private string GetSeriesID (string sceneName) {
		string result = null;
		int levelCount = levelNames.Count;
		for (int i = 0; i < levelCount; i++) {
			LevelInfo level = levelNames[i];
			if (level.sceneName == sceneName && !string.IsNullOrEmpty(level.seriesID)) {
				result = level.seriesID;
				break;
			}
		}
		return result;
	}
	
	public bool isLevelInSeries (string sceneName) {
		return GetSeriesID(sceneName) != null;
	}
	
	public string GetFirstLevelInSeries (string sceneName) {
		string result = null;
		string seriesID = GetSeriesID(sceneName);
		if (seriesID != null) {
			int levelCount = levelNames.Count;
			for (int i = 0; i < levelCount; i++) {
				LevelInfo level = levelNames[i];
				if (level.seriesID == seriesID) {
					result = level.sceneName;
					break;
				}
			}
		}
		return result;
	}
	
	/// <summary>
	/// This walks forward from the scene's own index and stops at the first entry outside the
	/// series, so it relies on the run being contiguous.
	/// </summary>
	public string GetFinalLevelInSeries (string sceneName) {
		string result = null;
		string seriesID = GetSeriesID(sceneName);
		if (seriesID != null) {
			int startIndex = GetLevelIndex(sceneName);
			int levelCount = levelNames.Count;
			for (int i = startIndex; i < levelCount; i++) {
				LevelInfo level = levelNames[i];
				if (level.seriesID == seriesID) {
					result = level.sceneName;
				} else {
					break;
				}
			}
		}
		return result;
	}
	
	/// <summary>
	/// Unlike the walks above, this collects matches from anywhere in the list.
	/// </summary>
	public List<string> GetAllLevelsInSeries (string sceneName) {
		List<string> result = new List<string>();
		string seriesID = GetSeriesID(sceneName);
		if (seriesID != null) {
			int levelCount = levelNames.Count;
			for (int i = 0; i < levelCount; i++) {
				LevelInfo level = levelNames[i];
				if (level.seriesID == seriesID) {
					result.Add(level.sceneName);
				}
			}
		}
		return result;
	}
	
	public int getCurrentLevelSeriesIndex () {
		return _currentLevelSeriesIndex;
	}

	public int getCurrentLevelSeriesCount () {
		return _seriesLevelCount;
	}
	
	public bool isFirstLevelInSeries () {
		return (_currentLevelSeriesIndex == 0);
	}

	public bool isNonFinalLevelInSeries () {
		return (_currentLevelSeriesIndex >= 0) && (_currentLevelSeriesIndex < (_seriesLevelCount - 1));
	}

	/// <summary>
	/// This does not check isLevelInSeries: a series index of -1 with a count of 0 also compares
	/// equal.
	/// </summary>
	public bool IsFinalLevelInSeries () {
		return (_currentLevelSeriesIndex == (_seriesLevelCount - 1));
	}
	
	public void ClearLevelSeriesData () {
		_maxLevelDialogShowedInSeries = -1;
	}
	
	void OnMasterDialogsComplete () {
		_maxLevelDialogShowedInSeries = _currentLevelSeriesIndex;
	}

	/// <summary>
	/// The static maximum lets the dialog for a series position be shown only once.
	/// ClearLevelSeriesData resets it, so position 0 counts as unseen again.
	/// </summary>
	public bool HasSeenSeriesLevelDialog () {
		return _currentLevelSeriesIndex <= _maxLevelDialogShowedInSeries;
	}
	
	public int GetLevelSeriesIndex () {
		return _currentLevelSeriesIndex;
	}
	
	public int GetSeriesLevelCount () {
		return _seriesLevelCount;
	}
	
	public CrewGateDefinition GetCrewGateDefinitionForLevel (string unlockedLevelName) {
		int count = crewGateLevels.Length;
		for (int i = 0; i < count; i++) {
			if (crewGateLevels[i].unlockedLevelName == unlockedLevelName) {
				return crewGateLevels[i];
			}
		}
		return null;
	}
	
	public int GetCrewGateIndexForLevel (string unlockedLevelName) {
		int count = crewGateLevels.Length;
		for (int i = 0; i < count; i++) {
			if (crewGateLevels[i].unlockedLevelName == unlockedLevelName) {
				return i;
			}
		}
		return -1;
	}

	public void OnApplicationPause (bool isPaused)
	{
		if (_loadingSpinner != null) {
			_loadingSpinner.HandleApplicationPause(isPaused);
		}
	}
}

[System.Serializable]
public class LevelInfo
{
	public string sceneName;
	public string humanReadableName;
	public string seriesID;
}

[System.Serializable]
public class CrewGateDefinition {
	public string requiredLevelName;
	public string unlockedLevelName;
	public bool isCrewGateFree;
	public string masterNameID;
	public GameObject masterPrefab;
	public bool isRemixStage;
}
