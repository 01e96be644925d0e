using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Everything the game keeps about the player on this device: the local save (JSON, formerly XML).
/// Its private part is synced with the online save (PrivatePersistedData), its public part is shown to
/// friends (PublicPersistedData).
/// </summary>
public class PersistedData
{
	public int schemaVersion = JSONDataPersistor.CurrentSchemaVersion;
	public string playerID = "Unknown";
	public int lifeCount = LifeManager.DefaultMaxLives;
	public string nextLifeTime = string.Empty;
	public long coinBalance = IACCoinManager.DEFAULT_COIN_VALUE;
	public int lifeReward = 0;

	public string crewGateName = string.Empty;
	public string crewGateTimerEndTime = string.Empty;
	public bool localNotificationEnabled = true;
	public List<PersistedLevelData> levels = new List<PersistedLevelData>();
	public List<PersistedPreferenceData> preferences = new List<PersistedPreferenceData>();
	public bool isMonetizer = false;
	public bool boughtLifePacks = false;
	public bool boughtPOLExtraBalls = false;
	public bool hasSentFBRequest = false;
	public List<InventoryItemData> inventory = new List<InventoryItemData>();
	public string playerFBID;
	public int roundID = 0;
	public int maxLevelPlayed = 0;
	public bool crewGateIsCompleted = true;
	public List<string> crewGateFacebookIDs = new List<string>();
	public string lastReturnFlowTime = string.Empty;
	public List<string> acceptedRewards = new List<string>();
	public bool extraBallBoostEnabled = false;
	public int boostsUsedCount = 0;
	public bool unlimitedLivesActive = false;
	public int bossBattleCurrentSeriesIndex = 0;
	public bool hasCompletedAllAvailableContent = false;

	public void SetLifeCount(int count, DateTime nextLife)
	{
		lifeCount = count;
		// No zone designator, so DateTime.Parse gives back the same clock time.
		nextLifeTime = nextLife.ToString("yyyy-MM-ddTHH:mm:ss.fffffff", CultureInfo.InvariantCulture);
	}

	public void SetCoinBalance(long amount)
	{
		coinBalance = amount;
	}

	public PrivatePersistedData GetPrivateData()
	{
		PrivatePersistedData data = new PrivatePersistedData();
		data.crewGateName = crewGateName;
		data.crewGateTimerEndTime = crewGateTimerEndTime;
		data.localNotificationEnabled = localNotificationEnabled;
		data.levels = PersistedDataMigrator.CloneListCloningValues(levels);
		data.preferences = PersistedDataMigrator.CloneListCloningValues(preferences);
		data.isMonetizer = isMonetizer;
		data.boughtLifePacks = boughtLifePacks;
		data.boughtPOLExtraBalls = boughtPOLExtraBalls;
		data.hasSentFBRequest = hasSentFBRequest;
		data.inventory = PersistedDataMigrator.CloneListCloningValues(inventory);
		data.coinBalance = coinBalance;
		data.playerFBID = playerFBID;
		data.roundID = roundID;
		data.maxLevelPlayed = maxLevelPlayed;
		data.crewGateIsCompleted = crewGateIsCompleted;
		data.crewGateFacebookIDs = new List<string>(crewGateFacebookIDs);
		data.lastReturnFlowTime = lastReturnFlowTime;
		data.acceptedRewards = new List<string>(acceptedRewards);
		data.extraBallBoostEnabled = extraBallBoostEnabled;
		data.boostsUsedCount = boostsUsedCount;
		data.unlimitedLivesActive = unlimitedLivesActive;
		data.bossBattleCurrentSeriesIndex = bossBattleCurrentSeriesIndex;
		data.hasCompletedAllAvailableContent = hasCompletedAllAvailableContent;

		PersistedLifeData lifeData = new PersistedLifeData();
		lifeData.playerID = playerID;
		lifeData.lifeCount = lifeCount;
		data.lifeData.Add(lifeData);

		return data;
	}

	public PublicPersistedData GetPublicData()
	{
		PublicPersistedData data = new PublicPersistedData();
		data.maxLevelPlayed = maxLevelPlayed;
		data.playerFBID = playerFBID;
		return data;
	}

	/// <summary>
	/// Takes the private data loaded from the online save. Its schema version is the private data's own,
	/// not this save's, so it is not taken.
	/// </summary>
	public void LoadPrivateData(PrivatePersistedData data)
	{
		crewGateName = data.crewGateName;
		crewGateTimerEndTime = data.crewGateTimerEndTime;
		localNotificationEnabled = data.localNotificationEnabled;
		levels = CloneList(data.levels);
		preferences = CloneList(data.preferences);
		isMonetizer = data.isMonetizer;
		boughtLifePacks = data.boughtLifePacks;
		boughtPOLExtraBalls = data.boughtPOLExtraBalls;
		hasSentFBRequest = data.hasSentFBRequest;
		inventory = CloneList(data.inventory);
		coinBalance = data.coinBalance;
		playerFBID = data.playerFBID;
		roundID = data.roundID;
		maxLevelPlayed = data.maxLevelPlayed;
		crewGateIsCompleted = data.crewGateIsCompleted;
		crewGateFacebookIDs = new List<string>(data.crewGateFacebookIDs ?? new List<string>());
		lastReturnFlowTime = data.lastReturnFlowTime;
		acceptedRewards = new List<string>(data.acceptedRewards ?? new List<string>());
		extraBallBoostEnabled = data.extraBallBoostEnabled;
		boostsUsedCount = data.boostsUsedCount;
		unlimitedLivesActive = data.unlimitedLivesActive;
		bossBattleCurrentSeriesIndex = data.bossBattleCurrentSeriesIndex;
		hasCompletedAllAvailableContent = data.hasCompletedAllAvailableContent;

		PersistedLifeData lifeData = (data.lifeData != null) ? data.lifeData.Find(x => x.playerID == playerID) : null;
		if (lifeData != null)
		{
			lifeCount = lifeData.lifeCount;
		}
	}

	// The online save may leave out an empty list.
	private static List<T> CloneList<T>(List<T> list) where T : ICloneable
	{
		return (list != null) ? PersistedDataMigrator.CloneListCloningValues(list) : new List<T>();
	}
}
