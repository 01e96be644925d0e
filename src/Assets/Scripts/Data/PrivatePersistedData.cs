/*
 * Holds a player's private save and resolves a conflict between the attempted save and the server
 * copy into one record. ResolveDataCallback writes into the attempted object: flags are ORed,
 * counters take the larger value, levels and the player's own life data are merged by key, and
 * crew gate and inventory state go through the two helpers below, with inventory handling chosen
 * by a server tunable.
 */
using System.Collections.Generic;
using System;
using Endure;

public class PrivatePersistedData : PersistableData {

	private const string ServerBucketKey = "PrivatePersistedData";

	public static int CurrentSchemaVersion = 1;

	public int schemaVersion = CurrentSchemaVersion;

	public string crewGateName = string.Empty;
	public string crewGateTimerEndTime = string.Empty;
	public bool localNotificationEnabled = true;
	public List<PersistedLevelData> levels = new List<PersistedLevelData>();
	public List<PersistedPreferenceData> preferences = new List<PersistedPreferenceData>();
	public bool isMonetizer = false;
	public bool boughtLifePacks = false;
	public bool boughtPOLExtraBalls = false;
	public bool hasSentFBRequest = false; //Is this save data previously sent facebook friend request
	public List<InventoryItemData> inventory = new List<InventoryItemData>();
	public long coinBalance = 10;
	public string playerFBID;
	public int roundID = 0;
	public int maxLevelPlayed = 0;
	public bool crewGateIsCompleted = false;
	public List<string> crewGateFacebookIDs = new List<string> ();
	public string lastReturnFlowTime = string.Empty;
	public List<string> acceptedRewards = new List<string>();
	public bool extraBallBoostEnabled = false;
	public int boostsUsedCount = 0;
	public List<PersistedLifeData> lifeData = new List<PersistedLifeData>();
	public bool unlimitedLivesActive = false;
	public int bossBattleCurrentSeriesIndex = 0;
	public bool hasCompletedAllAvailableContent = false;

	public string getServerBucket() { return ServerBucketKey; }

	/// <summary>
	/// newSave is the attempted object itself, so each assignment overwrites attempted, and any
	/// field not set keeps its attempted value.
	/// </summary>
	public static PrivatePersistedData ResolveDataCallback(PrivatePersistedData lastSuccessfulSave, PrivatePersistedData attempted, PrivatePersistedData onServer) {
		PDebug.Log("<PrivatePersistedData> Resolve Save Data");
		PrivatePersistedData newSave = attempted;

		// Here and below, flags are ORed and counters take the maximum, so a value set on either
		// side survives; roundID 7 locally and 9 on the server gives 9.
		newSave.schemaVersion = Math.Max(attempted.schemaVersion, onServer.schemaVersion);

		newSave.isMonetizer = attempted.isMonetizer || onServer.isMonetizer;
		newSave.boughtLifePacks = attempted.boughtLifePacks || onServer.boughtLifePacks;
		newSave.boughtPOLExtraBalls = attempted.boughtPOLExtraBalls || onServer.boughtPOLExtraBalls;
		newSave.hasSentFBRequest = attempted.hasSentFBRequest || onServer.hasSentFBRequest;
		newSave.roundID = Math.Max(attempted.roundID, onServer.roundID);
		newSave.maxLevelPlayed = Math.Max(attempted.maxLevelPlayed, onServer.maxLevelPlayed);
		
		newSave.localNotificationEnabled = attempted.localNotificationEnabled || onServer.localNotificationEnabled;

		// merge levels
		var mergedLevels = new Dictionary<string, PersistedLevelData>();
		for(int i = 0, il = attempted.levels.Count; i < il; i++) {
			var curLevel = attempted.levels[i];
			mergedLevels[curLevel.name] = curLevel;
		}
		for (int i = 0, il = onServer.levels.Count; i < il; i++) {
			var curLevel = onServer.levels[i];
			PersistedLevelData levelData = null;
			// For a name on both sides, Merge is called on the server level with the attempted one
			// and the server object then takes the slot; names on only one side are kept
			// unchanged.
			if(mergedLevels.TryGetValue(curLevel.name, out levelData)) {
				curLevel.Merge(levelData);
			}
			mergedLevels[curLevel.name] = curLevel;
		}
		var mergedLevelsList = new List<PersistedLevelData>(mergedLevels.Values);
		// Sorting by name keeps the list order independent of dictionary order.
		mergedLevelsList.Sort((PersistedLevelData a, PersistedLevelData b) => { return string.Compare(a.name, b.name); });
		newSave.levels = mergedLevelsList;

		//This assumes there will only be one LifeData per playerID.  If we're wrong about that, it'll need this logic changed.
		var serverLifeData = new List<PersistedLifeData>(onServer.lifeData);
		var myAttemptedLifeData = attempted.lifeData.Find(x => (x.playerID == PersistedDataManager.instance.GetPlayerID()));
		var matchingMyServerLifeData = serverLifeData.Find(x => (x.playerID == PersistedDataManager.instance.GetPlayerID()));

		// For the entry matching the current player ID, the larger life count wins; if only the
		// attempted save has one it is appended, and if it has none the server list is kept as is.
		if(myAttemptedLifeData != null) {
			if(matchingMyServerLifeData != null) {
				matchingMyServerLifeData.lifeCount = Math.Max(myAttemptedLifeData.lifeCount, matchingMyServerLifeData.lifeCount);
			}
			else {
				serverLifeData.Add(myAttemptedLifeData);
			}
		}
		newSave.lifeData = serverLifeData;

		MergeCrewGateData(attempted, onServer, newSave);

		// The completion flag follows the side with the higher maxLevelPlayed; on a tie the
		// attempted value stays.
		if(onServer.maxLevelPlayed > attempted.maxLevelPlayed) {
			newSave.hasCompletedAllAvailableContent = onServer.hasCompletedAllAvailableContent;
		}
		else {
			newSave.hasCompletedAllAvailableContent = attempted.hasCompletedAllAvailableContent;
		}

		var mergeMethod = ServerTunablesManager.QueryString("inventoryMergeMethod", "merge-max");
		switch(mergeMethod) {
		case "server authoritative":
			newSave.inventory = onServer.inventory;
			newSave.coinBalance = onServer.coinBalance;
			newSave.unlimitedLivesActive = onServer.unlimitedLivesActive;
			break;
		case "merge-max":
		default:
			newSave.inventory = MergeInventoryItemData(attempted.inventory, onServer.inventory);
			newSave.coinBalance = Math.Max(attempted.coinBalance, onServer.coinBalance);
			newSave.unlimitedLivesActive = attempted.unlimitedLivesActive || onServer.unlimitedLivesActive;
			break;
		}

		// These four fields always come from the server copy, replacing whatever the attempted
		// save held.
		newSave.preferences = onServer.preferences;

		newSave.acceptedRewards = onServer.acceptedRewards;
		newSave.boostsUsedCount = onServer.boostsUsedCount;
		newSave.bossBattleCurrentSeriesIndex = onServer.bossBattleCurrentSeriesIndex;

		return newSave;
	}

	/// <summary>
	/// Chooses crew gate state by comparing the gate indexes of the two saved gate names; the
	/// further gate wins wholesale, and equal gates are merged field by field.
	/// </summary>
	public static void MergeCrewGateData (PrivatePersistedData attempted, PrivatePersistedData onServer, PrivatePersistedData newSave) {
		var serverCrewGateIndex = SharedManagers.levelManager.GetCrewGateIndexForLevel(onServer.crewGateName);
		var myAttemptedCrewGateIndex = SharedManagers.levelManager.GetCrewGateIndexForLevel(attempted.crewGateName);

		// An attempted index of -1 also sends everything to the server copy, even when the server
		// index is -1 too.
		if(serverCrewGateIndex > myAttemptedCrewGateIndex || myAttemptedCrewGateIndex == -1) {
			newSave.crewGateName = onServer.crewGateName;
			newSave.crewGateTimerEndTime = onServer.crewGateTimerEndTime;
			newSave.crewGateIsCompleted = onServer.crewGateIsCompleted;
			newSave.crewGateFacebookIDs = onServer.crewGateFacebookIDs;
		}
		else {
			if(myAttemptedCrewGateIndex > serverCrewGateIndex) {
				newSave.crewGateName = attempted.crewGateName;
				newSave.crewGateTimerEndTime = attempted.crewGateTimerEndTime;
				newSave.crewGateIsCompleted = attempted.crewGateIsCompleted;
				newSave.crewGateFacebookIDs = attempted.crewGateFacebookIDs;
			}
			else {
				// Equal indexes: completed if either side completed, and a completed gate has its
				// timer cleared and its friend ID list emptied; crewGateName keeps the attempted
				// value.
				newSave.crewGateIsCompleted = onServer.crewGateIsCompleted || attempted.crewGateIsCompleted;
				
				if (newSave.crewGateIsCompleted) {
					newSave.crewGateTimerEndTime = string.Empty;
					newSave.crewGateFacebookIDs = new List<string>();
				} else {
					DateTime serverTime = DateTime.MinValue;
					DateTime localTime = DateTime.MinValue;
					// A failed parse leaves MinValue, so an unparseable attempted time never loses
					// to the server; with server 10:00 and attempted 12:00 the earlier server time
					// is kept.
					DateTime.TryParse(onServer.crewGateTimerEndTime, out serverTime);
					DateTime.TryParse(attempted.crewGateTimerEndTime, out localTime);
					
					if (serverTime < localTime) {
						newSave.crewGateTimerEndTime = onServer.crewGateTimerEndTime;
					} else {
						newSave.crewGateTimerEndTime = attempted.crewGateTimerEndTime;
					}

					// A null list counts as empty; the longer list wins and a tie keeps the
					// attempted list.
					var numOnServerFBIDs = onServer.crewGateFacebookIDs != null ? onServer.crewGateFacebookIDs.Count : 0;
					var numLocalFBIDs = attempted.crewGateFacebookIDs != null ? attempted.crewGateFacebookIDs.Count : 0;

					if (numOnServerFBIDs > numLocalFBIDs) {
						newSave.crewGateFacebookIDs = onServer.crewGateFacebookIDs;
					} else {
						newSave.crewGateFacebookIDs = attempted.crewGateFacebookIDs;
					}
				}
			}
		}
	}

	/// <summary>
	/// newSave here is the attempted inventory. The tunable is read again, and server authoritative
	/// returns the server list itself.
	/// </summary>
	public static List<InventoryItemData> MergeInventoryItemData(List<InventoryItemData> newSave, List<InventoryItemData> onServer) {
		List<InventoryItemData> mergedInventory = new List<InventoryItemData>();

		var mergeMethod = ServerTunablesManager.QueryString("inventoryMergeMethod", "merge-max");
		switch(mergeMethod) {
		case "server authoritative":
			mergedInventory = onServer;
			break;
		case "merge-max":
		default:
			var categoryTypeHashSet = new HashSet<string>();

			foreach (InventoryItemData item in newSave) {
				// Items are matched by category and type joined into one key, and every attempted
				// item starts in the result.
				categoryTypeHashSet.Add(item.category + " : " + item.type);
				mergedInventory.Add(item);
			}

			foreach (var serverItemInstance in onServer) {
				var serverItem = (InventoryItemData)serverItemInstance;
				var mergedItem = serverItem;
				// FindIndex takes the first entry with that category and type; it is merged with
				// the server item, removed, and the merged item appended, so matched items move to
				// the end in server order.
				if (categoryTypeHashSet.Contains(serverItem.category + " : " + serverItem.type)) {
					var index = mergedInventory.FindIndex(data => data.category == serverItem.category && data.type == serverItem.type);
					var attemptedItem = mergedInventory[index];
					mergedItem = InventoryItemData.Merge(attemptedItem, serverItem);

					mergedInventory.RemoveAt(index);
				}

				mergedInventory.Add(mergedItem);
			}
			break;
		}

		return mergedInventory;
	}
}
