/*
 * Decides whether to offer an ad at three placements and which reward it grants, driven by A/B
 * test variables. ApplyABTestVariables sets the level gates, turn caps, reward weights and the
 * enabled flag. ShouldShowAds spends one turn per allowed showing, and ResetCap refills the turns.
 * The life-bank turns and their next refill time are stored in the registry so they survive a
 * relaunch, and Update refills them once that time passes. Toggling ads or pausing the app flags a
 * mediator restart, which Update retries each frame and which is held off while NotifyAdIsPlaying
 * reports an ad is playing.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This class integrates AB test capabilities for integration ads into Peggle
/// </summary>
public class AdsMissionControl : MonoBehaviour, ABTestable
{

	private const string ADS_ENABLED_KEY = "AdsEnabled";
	
	private const string ADS_POL_LEVEL_KEY = "POLLevel";

	private const string ADS_PRE_LEVEL_KEY = "PreLvlLevel";

	private const string ADS_LIFE_LEVEL_KEY = "LifeBankLevel";

	/// <summary>
	/// Probability integer. Higher value means better chance.
	/// </summary>
	private const string ADS_EXTRABALLS_POSSIBILITY_KEY = "prob_extraBalls";
	
	/// <summary>
	/// Probability integer. Higher value means better chance.
	/// </summary>
	private const string ADS_GREENPEGS_POSSIBILITY_KEY = "prob_extraGreen";
	
	/// <summary>
	/// Probability integer. Higher value means better chance.
	/// </summary>
	private const string ADS_SUPERGUIDE_POSSIBILITY_KEY = "prob_superGuide";
	
	/// <summary>
	/// Probability integer. Higher value means better chance.
	/// </summary>
	private const string ADS_RINGOFFIRE_POSSIBILITY_KEY = "prob_ringOfFire";

	private const string ADS_TURNCAP_PRELEVEL = "truncap_preLvl";

	private const string ADS_TURNCAP_POL = "turncap_pol";

	private const string ADS_TURNCAP_LIFE = "turncap_life";

	private const string ADS_TIMECAP_LIFE = "timecap_life";

	private readonly object syncLock = new object();
	/// <summary>
	/// Set by pausing and by toggling ads; Update clears it only after SafeRestart reports that the
	/// restart ran.
	/// </summary>
	private bool needToRestart = false;


	public enum AdsServingLocation{
		PointOfLose,
		PreLevelStart,
		LifeBankDialog
	}

	public enum AdsRewardType
	{
		ExtraBalls,
		ExtraGreenPegs,
		SuperGuide,
		RingOfFire,
		totalNum
	}

	#region local parameters

	private bool adsEnabled;
	private string polLevel;
	private string lifeLevel;
	private string preLevelLevel;

	private int preLvlTurn;
	private int preLvlTurnCap = 2;

	private int polTurn;
	private int polTurnCap = 2;
	
	private int lifeTurn;
	private int lifeTurnCap = 3;
	private int lifeTimeCap = 1800;	// cap ads showing up in Lifebank every 30mins

	/// <summary>
	/// A value of -1 means no refill time is stored yet, so the first Update that runs is past it
	/// and refills the life-bank turns at once.
	/// </summary>
	private long nextLifeTime = -1;

	/// <summary>
	/// Possibilities between all reward types.
	/// </summary>
	private int[] possibilities;
	/// <summary>
	/// Zero until ApplyABTestVariables runs. Random.Range(0, 0) returns 0, so GetRandomRewardType
	/// then yields index 0.
	/// </summary>
	private int maxSeed;

	#endregion

	public long GetTimestampInSeconds()
	{
		return (long)(System.DateTime.UtcNow - new System.DateTime(1970, 1, 1)).TotalSeconds;
	}

	/// <summary>
	/// Refills a placement's turn counter. For the life bank it also schedules the next refill and
	/// saves both values, which Start reads back.
	/// </summary>
	public void ResetCap(AdsServingLocation location)
	{
		switch(location)
		{
			case AdsServingLocation.LifeBankDialog:
				lifeTurn = lifeTurnCap;
				nextLifeTime = GetTimestampInSeconds() + lifeTimeCap;
				Platform.WriteDataToRegistry("AdsTimeCap", nextLifeTime.ToString());
				Platform.WriteDataToRegistry("AdsTurnCap", lifeTurn.ToString());
				break;
			case AdsServingLocation.PointOfLose:
				polTurn = polTurnCap;
				break;
			case AdsServingLocation.PreLevelStart:
				preLvlTurn = preLvlTurnCap;
				break;
		}
	}

	/// <summary>
	/// A placement is allowed only if its configured level is unlocked. A null or empty level name
	/// returns false without spending a turn.
	/// </summary>
	public bool ShouldShowAds(AdsServingLocation location)
	{
		string levels = string.Empty;
		switch (location)
		{
		case AdsServingLocation.PointOfLose:
			levels = polLevel;
			break;
		case AdsServingLocation.LifeBankDialog:
			levels = lifeLevel;
			break;
		case AdsServingLocation.PreLevelStart:
			levels = preLevelLevel;
			break;
		}

		if (!string.IsNullOrEmpty(levels))
		{
			levels = levels.ToLower();
			bool levelNotLocked = !PersistedDataManager.instance.IsLevelLocked(levels);
			if (location == AdsServingLocation.PointOfLose)
			{
				// Because of short-circuiting, the post-decrement runs only when the earlier
				// checks pass. With a cap of 2, the first two calls return true (2→1, 1→0) and the
				// third returns false while the counter drops to -1.
				return levelNotLocked && (!PersistedDataManager.instance.GetBoughtPOLPurchase()) &&
					polTurn-- > 0;
			}
			else if (location == AdsServingLocation.LifeBankDialog)
			{
				bool bResult = levelNotLocked && (!PersistedDataManager.instance.GetBoughtLifePacks()) &&
					lifeTurn-- > 0;
				// Saved after every call, even a refused one, so a relaunch resumes from the same
				// count.
				Platform.WriteDataToRegistry("AdsTurnCap", lifeTurn.ToString());
				return bResult;
			}
			else
			{
				return levelNotLocked && preLvlTurn-- > 0;
			}
		}
		return false;
	}

	public AdsRewardType GetRandomRewardType()
	{
		// possibilities holds running totals. With weights 10,20,30,40 the totals are
		// 10,30,60,100. A seed from 0 to 99 of 45 first falls below 60, giving index 2
		// (SuperGuide). If all weights are 0, no entry matches and index 0 is returned.
		int seed = UnityEngine.Random.Range(0, maxSeed);
		int retVal = 0;
		for (int i = 0; i < possibilities.Length; i++)
		{
			if (seed < possibilities[i])
			{
				retVal = i;
				break;
			}
		}
		return (AdsRewardType)retVal;
	}

	public void NotifyAdIsPlaying(bool playing)
	{
		// Shares the lock with Update's restart check, so a restart is not attempted while this
		// flag is changing.
		lock (syncLock)
		{
			SharedManagers.adsMediatorManager.safeToRestart = !playing;
		}
	}

	#region protected functions

	private const int totalRewardTypes = 4;
	void Start()
	{
		SharedManagers.abTestManager.RegisterTestable(this);

		// Sized to the four rewards that come before totalNum, indexed by AdsRewardType.
		possibilities = new int[totalRewardTypes];
		maxSeed = 0;
		for (int i = 0; i < possibilities.Length; i++)
		{
			possibilities[i] = 25;	// initialize evenly, should be overwritten
		}

		// The life bank is not reset here; its state comes from the registry below.
		ResetCap(AdsServingLocation.PointOfLose);
		ResetCap(AdsServingLocation.PreLevelStart);

		string nextTimestampStr = Platform.ReadDataFromRegistry("AdsTimeCap", null);
		if (nextTimestampStr != null)
		{
			long nextTimestamp;
			bool success = long.TryParse(nextTimestampStr, out nextTimestamp);
			if (success)
			{
				nextLifeTime = nextTimestamp;
			}
			// Read only when a refill time was stored. A failed parse leaves lifeTurn at 0.
			string lifeTurnStr = Platform.ReadDataFromRegistry("AdsTurnCap", "3");
			int.TryParse(lifeTurnStr, out lifeTurn);
		}
	}
	
	void OnDestroy()
	{
		SharedManagers.abTestManager.UnregisterTestable(this);
	}

	void Update()
	{
		lock(syncLock)
		{
			if(needToRestart)
			{
				// Keeps the flag set while a restart is refused, so it is retried on a later
				// frame.
				needToRestart = !SharedManagers.adsMediatorManager.SafeRestart();
			}
		}

		// Once the refill time passes, ResetCap moves it forward by lifeTimeCap, so this fires
		// once per period.
		if (GetTimestampInSeconds() > nextLifeTime)
		{
			ResetCap(AdsServingLocation.LifeBankDialog);
		}
	}

	/// <summary>
	/// Runs on both pause and resume, and writes the flag outside the lock.
	/// </summary>
	public void OnApplicationPause(bool pauseStatus)
	{
		needToRestart = true;
	}
	#endregion


	#region ABTestable

	public string GetABTestResourceID()
	{
		return "abtest_ads";
	}

	public void ApplyABTestVariables(Dictionary<string, string> variables)
	{
		// Resets every weight to 25, so a reward missing from this variable set falls back to an
		// even weight.
		for (int i = 0; i < possibilities.Length; i++)
		{
			possibilities[i] = 25;	// initialize evenly, should be overwritten
		}
		bool wasLifeCapSet = false;

		foreach (string key in variables.Keys)
		{
			string value = variables [key];
			switch(key)
			{
				case ADS_ENABLED_KEY:
					bool wasAdsEnabled = false;
					// Despite its name, wasAdsEnabled receives the new value. The mediator is
					// re-enabled or disabled and restarted only when this value differs from the
					// current one.
					ABTestManager.TryConvertValueAbsolute(value, ref wasAdsEnabled);
					if (adsEnabled != wasAdsEnabled)
					{
						PDebug.Log("Restarting AdsMediatorManager");
						AdsMediatorManager manager = SharedManagers.adsMediatorManager;
						if (wasAdsEnabled)
						{
							PDebug.Log("Restarting AdsMediatorManager: YES");
							// Enables all three networks together; 0 disables them all.
							manager.EnableAds(AdsMediatorManager.UltraEnabledMask | AdsMediatorManager.SSAEnabledMask | AdsMediatorManager.CAEnabledMask);
						}
						else
						{
							PDebug.Log("Restarting AdsMediatorManager: NO");
							manager.EnableAds(0);
						}
						adsEnabled = wasAdsEnabled;
						needToRestart = true;
					}
					break;
				case ADS_POL_LEVEL_KEY:
					polLevel = value;
					break;
				case ADS_PRE_LEVEL_KEY:
					preLevelLevel = value;
					break;
				case ADS_LIFE_LEVEL_KEY :
					lifeLevel = value;
					break;
				case ADS_EXTRABALLS_POSSIBILITY_KEY:
					ABTestManager.TryConvertValueAbsolute(value, ref possibilities[(int)AdsRewardType.ExtraBalls], 0);
					break;
				case ADS_GREENPEGS_POSSIBILITY_KEY:
					ABTestManager.TryConvertValueAbsolute(value, ref possibilities[(int)AdsRewardType.ExtraGreenPegs],  0);
					break;
				case ADS_SUPERGUIDE_POSSIBILITY_KEY:
					ABTestManager.TryConvertValueAbsolute(value, ref possibilities[(int)AdsRewardType.SuperGuide],  0);
					break;
				case ADS_RINGOFFIRE_POSSIBILITY_KEY:
					ABTestManager.TryConvertValueAbsolute(value, ref possibilities[(int)AdsRewardType.RingOfFire],  0);
					break;
				case ADS_TURNCAP_POL:
					ABTestManager.TryConvertValueAbsolute(value, ref polTurnCap, 1);
					ResetCap(AdsServingLocation.PointOfLose);
					break;
				case ADS_TURNCAP_LIFE:
					wasLifeCapSet = true;
					ABTestManager.TryConvertValueAbsolute(value, ref lifeTurnCap, 1);
					break;
				case ADS_TURNCAP_PRELEVEL:
					ABTestManager.TryConvertValueAbsolute(value, ref preLvlTurnCap, 1);
					ResetCap(AdsServingLocation.PreLevelStart);
					break;
				case ADS_TIMECAP_LIFE:
					wasLifeCapSet = true;
					ABTestManager.TryConvertValueAbsolute(value, ref lifeTimeCap, 1);
					break;
			}
		}

		// Refills the life bank only if a life cap arrived and no refill time is pending, so a
		// stored schedule is kept.
		if (wasLifeCapSet && nextLifeTime <= 0)
		{
			ResetCap(AdsServingLocation.LifeBankDialog);
		}

		// Turns the weights into running totals. For example, 25 each becomes 25,50,75,100, with
		// maxSeed 100.
		maxSeed = 0;
		for (int i = 0; i < possibilities.Length; i++)
		{
			maxSeed += possibilities[i];
			possibilities[i] = maxSeed;
		}
	}

	#endregion
}
