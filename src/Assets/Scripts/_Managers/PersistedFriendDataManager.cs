/*
 * Fetches friends' public save data for the logged-in Facebook user and hands the combined result
 * to OnFriendPublicDataAvailable listeners. A query first waits for the friend list, reuses the
 * last result if it is recent and the list unchanged, and otherwise reads a per-friend file cache,
 * asking the server only for friends with no usable cache entry. Cache reads and writes are spread
 * over frames, ten friends per frame.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Endure;

public class PersistedFriendDataManager : MonoBehaviour {
	public const string StaticInstanceName = "_PersistedFriendDataManager";
	private Loader<PublicPersistedData> _publicDataLoader;
	/// <summary>
	/// 86400 / 60 = 1440 seconds, so a repeat query within 24 minutes reuses the last result.
	/// </summary>
	const float ServerQueryIntervalSeconds = (24 * 60 * 60) / 60;
	/// <summary>
	/// Cached files older than 1410 seconds are ignored and refetched.
	/// </summary>
	const float MaxCachedFriendDataAgeSeconds = 1410;
	private string[] _lastFBFriendsList;
	private System.DateTime _lastQueryTime = System.DateTime.MinValue;
	private Dictionary<string, PublicPersistedData> _lastServerQueryResult = new Dictionary<string, PublicPersistedData>();
	const string FileCacheKeyPrefix = "friend_data_";
	private List<string> _friendsToLoad = new List<string>();

	private static PersistedFriendDataManager _instance;
	const int MaxFriendsToProcessPerFrame = 10;

	/// <summary>
	/// Created lazily on first access as a component on a new GameObject kept across scene loads.
	/// </summary>
	public static PersistedFriendDataManager instance {
		get {
			if (_instance == null)
			{
				PersistedDataManager pdm = PersistedDataManager.instance;
				GameObject go = new GameObject(StaticInstanceName);
				DontDestroyOnLoad(go);
				_instance = go.AddComponent<PersistedFriendDataManager>();
			}
			return _instance;
		}
	}

	void Start() {
		_publicDataLoader = Loader<PublicPersistedData>.Create(
			UnityHttpStringPoster.GetInstance(),
			PersistedDataManager.GetServerURL()
		);
	}

	public event System.Action<IDictionary<string, PublicPersistedData>> OnFriendPublicDataAvailable;

	public void GetFriendPublicData() {
		if (!FB.IsLoggedIn) {
			return;
		}
		StartCoroutine(GetFriendPublicDataCoroutine());
	}

	IEnumerator GetFriendPublicDataCoroutine() {
		while(!SharedManagers.facebookManager.IsFBUserFriendsDataAvailable()) {
			yield return null;
		}

		var fbManager = SharedManagers.facebookManager;
		var friendIDs = fbManager.GetFBAppFriendsIds();

		var timeSinceLastQuery = (System.DateTime.Now - _lastQueryTime).TotalSeconds;
		// Arrays compare by reference here, so the list counts as unchanged only when the same
		// array object is returned again.
		bool sameFriendList = _lastFBFriendsList == friendIDs;

		if ((timeSinceLastQuery < ServerQueryIntervalSeconds) && sameFriendList) {
			yield return null;
			ProcessFriendPublicData(_lastServerQueryResult);
		}
		else {
			yield return StartCoroutine(QueryForFriendData(friendIDs));
		}
	}

	IEnumerator QueryForFriendData(string[] friendIDs) {
		// The previous result is cleared first; with no friend IDs nothing is loaded and no event
		// is raised.
		_lastServerQueryResult.Clear();
		if (friendIDs.Length > 0) {
			yield return StartCoroutine(LoadCachedFriendData(friendIDs));

			_lastQueryTime = System.DateTime.Now;
			_lastFBFriendsList = friendIDs;
			// Friends served from cache are already in _lastServerQueryResult; only the rest go to
			// the server loader, whose callback adds them.
			if (_friendsToLoad.Count > 0) {
				_publicDataLoader.load(_friendsToLoad.ToArray(), CacheAndProcessFriendPublicData);
			}
			else {
				yield return null;
				ProcessFriendPublicData(_lastServerQueryResult);
			}
		}
	}

	IEnumerator LoadCachedFriendData(string[] friendIDs) {
		_friendsToLoad.Clear();

		int friendsLoadedThisFrame = 0;
		int friendIDsCount = friendIDs.Length;
		for (int n = 0; n < friendIDsCount; n++) {
			string friendID = friendIDs[n];

			if (!LoadCachedFriendData(friendID)) {
				_friendsToLoad.Add(friendID);
			}

			friendsLoadedThisFrame++;
			if (friendsLoadedThisFrame >= MaxFriendsToProcessPerFrame) {
				friendsLoadedThisFrame = 0;
				yield return null;
			}
		}
	}

	bool LoadCachedFriendData(string friendID) {
		bool loadedData = false;

		var cacheKey = FileCacheKeyPrefix + friendID;
		string data = null;
		// A hit needs a cache file within the age limit that also deserializes; otherwise the
		// caller queues the friend for the server.
		if (LocalFileCache.TryLoad(cacheKey, MaxCachedFriendDataAgeSeconds, out data)) {
			var deserializedData = PublicPersistedData.Deserialize(data);
			if (deserializedData != null) {
				_lastServerQueryResult[friendID] = deserializedData;
				loadedData = true;
			}
		}

		return loadedData;
	}

	void CacheAndProcessFriendPublicData(EndureResponseStatus status, IDictionary<string, PublicPersistedData> publicFriendData) {
		StartCoroutine(CacheAndProcessFriendPublicDataCoroutine(publicFriendData));
	}

	IEnumerator CacheAndProcessFriendPublicDataCoroutine(IDictionary<string, PublicPersistedData> publicFriendData) {
		int friendsCachedThisFrame = 0;
		foreach (var friendData in publicFriendData.Values) {

			// Entries without an ID are skipped because the ID is both the result key and the
			// cache key.
			if (friendData.playerFBID == null) {
				continue;
			}

			_lastServerQueryResult[friendData.playerFBID] = friendData;

			var cacheKey = FileCacheKeyPrefix + friendData.playerFBID;
			LocalFileCache.Store(cacheKey, friendData.Serialize());

			friendsCachedThisFrame++;
			if (friendsCachedThisFrame >= MaxFriendsToProcessPerFrame) {
				friendsCachedThisFrame = 0;
				yield return null;
			}
		}

		// Listeners get cached and freshly fetched friends together.
		ProcessFriendPublicData(_lastServerQueryResult);
	}

	void ProcessFriendPublicData(IDictionary<string, PublicPersistedData> publicFriendData) {
		if (OnFriendPublicDataAvailable != null) {
			OnFriendPublicDataAvailable(publicFriendData);
		}
	}
}
