/*
 * Tracks the player's lives in PersistedDataManager as a count plus the time the next life
 * arrives. The cap is a server tunable plus a Facebook login reward. Refill time starts at a
 * default and can be replaced by an A/B test variable. CheckForNextLife makes up for elapsed time,
 * possibly granting several lives at once. Each change reschedules a local notification for when
 * lives will be full.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using SmoothMoves;

public class LifeManager : ABTestable
{
	public const bool EnforceLifeRequirement = true;

	private const string ABTestVariableLifeRechargeAbsolute = "life_recharge";
	
	public const int DefaultMaxLives = 5;
	public const int DefaultLifeRewards = 1;
	public const int DefaultLifeRefillTimeMinutes = 30; // default test number, any variables fetch would overwrite this

	private float _lifeRefillTime;
	private PersistedDataManager _persistedDataManager;

	private static LifeManager _instance = null;
	
	/// <summary>
	/// Created on first access. The constructor reads PersistedDataManager.instance and registers
	/// with the A/B test manager, so both must exist by then.
	/// </summary>
	public static LifeManager instance
	{
		get {
			if (_instance == null) {
				_instance = new LifeManager();
			}
			return _instance;
		}
	}
	
	/// <summary>
	/// For example, with the default tunable of 5 and a logged-in reward of 1, the cap is 6. When
	/// logged out, the cap is the tunable alone.
	/// </summary>
	public static int CalculateMaxLives ()
	{
		int fbReward = 0;
		if( FacebookManager.GetInstance().IsFBLoggedIn() )
		{
			fbReward = LifeManager.GetFBLifeReward();
		}

		return ServerTunablesManager.QueryInt("maxLives", DefaultMaxLives) + fbReward;
	}
	
	private static int GetFBLifeReward()
	{
		int fbReward = 0;
		FacebookManager fbManager = FacebookManager.GetInstance();
		if( fbManager.incentivisedLoginEnabled )
		{
			// Takes the larger of the incentivised value and the "fbLifeReward" tunable, and
			// returns 0 if incentivised login is off.
			fbReward = Math.Max(fbManager.incentivisedValue, ServerTunablesManager.QueryInt("fbLifeReward", DefaultLifeRewards));
		}

		return fbReward;
	}
	
	void CalculateLifeRefillTime(int minutes)
	{
		// Converts minutes to seconds, so 30 gives 1800. The notification is then rescheduled to
		// use the new time.
		_lifeRefillTime = (float) (minutes * 60); // 60 secs in min, times num min
		UpdateLocalNotification();
	}

	private LifeManager ()
	{
		// Must be assigned before CalculateLifeRefillTime, because that call reaches
		// UpdateLocalNotification, which reads life data.
		_persistedDataManager = PersistedDataManager.instance;
		CalculateLifeRefillTime(DefaultLifeRefillTimeMinutes); // initialize with default test time, until we hear otherwise
		SharedManagers.abTestManager.RegisterTestable(this);
	}

	public void ClampLifeCount ()
	{
		int lifeCount = _persistedDataManager.GetLifeCount();
		int maxLives = CalculateMaxLives();
		
		// Writes back only when the count is negative or at or above the cap. The stored next-life
		// time is kept unchanged.
		if (lifeCount < 0 || lifeCount >= maxLives)
		{
			lifeCount = Mathf.Clamp(lifeCount, 0, maxLives);
			
			DateTime nextLifeTime = _persistedDataManager.GetNextLifeTime();
			_persistedDataManager.RecordLifeData(lifeCount, nextLifeTime);
		}
	}
	
	public int GetLifeCount ()
	{
		return _persistedDataManager.GetLifeCount();
	}

	public TimeSpan GetTimeUntilNextLife ()
	{
		TimeSpan result;
		
		DateTime nextLifeTime = _persistedDataManager.GetNextLifeTime();
		DateTime now = DateTime.UtcNow;

		// Never negative: once the next-life time has passed, the result is zero.
		if (now < nextLifeTime) {
			result = nextLifeTime - now;
		} else {
			result = new TimeSpan(0);
		}
		
		return result;
	}
	
	public string GetTimeUntilNextLifeString ()
	{
		TimeSpan ts = GetTimeUntilNextLife();

		// When the countdown has reached zero, lives are regenerated first so the timer moves on
		// to the next life.
		if (ts.Ticks <= 0) {
			// Utilize the possibility the game was open longer than the refill time, so we can cause the next "life" to appear sooner (and not appear stuck at 0:00):
			CheckForNextLife();
			ts = GetTimeUntilNextLife();
		}
		return string.Format("{0:D2}:{1:D2}", ts.Minutes, ts.Seconds);
	}
	
	public bool CheckForNextLife ()
	{
		bool refilled = false;

		// Regenerate lives:
		int lifeCount = _persistedDataManager.GetLifeCount();
		if (lifeCount < CalculateMaxLives()) {
			DateTime nextLifeTime = _persistedDataManager.GetNextLifeTime();
			DateTime now = DateTime.UtcNow;
			
			// Utilize the possibility the game was open longer than the refill time, to potentially regain more than one life:
			if (now >= nextLifeTime) {
				// Example with a refill time of 1800 s and now 4000 s past the stored time:
				// lifeIncrease = 1 + 2 = 3 and remainder = 400, so the next life is due in 1400 s.
				// AddLives caps the count at the maximum.
				float secondsBetweenTimes = (float)(now - nextLifeTime).TotalSeconds;
				float remainder = secondsBetweenTimes % _lifeRefillTime;
				int lifeIncrease = 1 + (int)(secondsBetweenTimes / _lifeRefillTime);

				AddLives(lifeIncrease, _lifeRefillTime - remainder);
				refilled = true;
			}
		}
		
		return refilled;
	}
	
	/// <summary>
	/// NaN means the full refill time is used. A negative delta is allowed and has no lower bound
	/// here. The count and the next-life time are stored only when the count actually changes.
	/// </summary>
	public void AddLives (int deltaLives, float timeUntilNextLife = Single.NaN)
	{
		if (Single.IsNaN(timeUntilNextLife)) {
			timeUntilNextLife = _lifeRefillTime;
		}
		
		int lifeCount = _persistedDataManager.GetLifeCount();

		int newLifeCount = Math.Min(CalculateMaxLives(), lifeCount + deltaLives);
		if (newLifeCount != lifeCount) {
			DateTime nextLifeTime = DateTime.UtcNow.AddSeconds(timeUntilNextLife);
			_persistedDataManager.RecordLifeData(newLifeCount, nextLifeTime);
		}
		UpdateLocalNotification();
	}

	public void DecrementLifeCount ()
	{
		if (_persistedDataManager.GetLevelMaxScore(Application.loadedLevelName) > 0 || _persistedDataManager.GetUnlimitedLivesActive()) {
			// Never use a life to replay a level the player already won on.
			// Unlimited Lives powerup means you never decrement ever anyway.
			return;
		}

		int lifeCount = _persistedDataManager.GetLifeCount();
		DateTime nextLifeTime = _persistedDataManager.GetNextLifeTime();
		// At the cap no countdown was running, so a fresh one starts now. Below the cap, the
		// existing countdown is kept.
		if( lifeCount >= CalculateMaxLives() ) {
			nextLifeTime = DateTime.UtcNow.AddSeconds(_lifeRefillTime);
		}
		lifeCount = Math.Max(0, lifeCount - 1);
		_persistedDataManager.RecordLifeData(lifeCount, nextLifeTime);
		UpdateLocalNotification();
	}
	
	public bool CanPlayLevel (string levelName) {
		bool result = false;
		
		int lifeCount = _persistedDataManager.GetLifeCount();
		// A level the player has already scored on can be played even with zero lives.
		if (lifeCount > 0 || _persistedDataManager.GetLevelMaxScore(levelName) > 0) {
			result = true;
		}
		return result;
	}

	public void UpdateLocalNotification ()
	{
		LocalNotificationManager localManager = LocalNotificationManager.GetInstance();
		if (localManager != null) {
			int lifeCount = GetLifeCount();
			int maxLives = CalculateMaxLives();
			
			if (Preferences.GetPreference("Get full lives notifications") && lifeCount < maxLives) {
				DateTime nextLifeTime = _persistedDataManager.GetNextLifeTime();
				// Full lives arrive at the next-life time plus one refill period for each further
				// missing life. For example, with 2 of 5 lives and 1800 s, that is next-life time
				// + 3600 s.
				DateTime secondaryLifeTime = nextLifeTime.AddSeconds(_lifeRefillTime * (maxLives - (lifeCount + 1)));
				int secondsUntilNotify = (int)(secondaryLifeTime - DateTime.UtcNow).TotalSeconds;
				LocalNotificationManager.LocalNotificationData localNotificationData = null;
				// The existing category-1 notification is cancelled first, so at most one
				// full-lives notification is pending.
				localManager.CancelLocalNotficationCategory(1);
				localNotificationData = new LocalNotificationManager.AndroidNotificationData(
					localManager.GetLocalizedNotificationText(LocalNotificationManager.NotificationCategory.LivesFull),
					localManager.GetLocalizedNotificationText(LocalNotificationManager.NotificationCategory.LivesFull),
					localManager.GetLocalizedNotificationText(LocalNotificationManager.NotificationCategory.LivesFull),
					1,
					secondsUntilNotify);
				localManager.ScheduleLocalNotification(localNotificationData, 0);
			} else {
				localManager.CancelLocalNotficationCategory(1);
			}
		}
	}
	
	// ABTestable member functions
	public string GetABTestResourceID()
	{
		// No AB test control for this value.
		return null;
	}
	
	public void ApplyABTestVariables(Dictionary<string, string> variables)
	{
		string variableValue;
		// If the variable is absent, the current refill time stays as it is.
		if (variables.TryGetValue(ABTestVariableLifeRechargeAbsolute, out variableValue))
		{
			int lifeRefillTimeMinutes = DefaultLifeRefillTimeMinutes;
			ABTestManager.TryConvertValueAbsolute(variableValue, ref lifeRefillTimeMinutes, 1);
			CalculateLifeRefillTime(lifeRefillTimeMinutes);
		}
	}
	
	public void OnFBInit()
	{
		// Logged out but a reward is still recorded, so the reward lives are taken back.
		if( !FacebookManager.GetInstance().IsFBLoggedIn() && _persistedDataManager.GetLifeReward() > 0 )
		{
			OnFBLoginChanged(false);
		}
		ClampLifeCount();
	}

	public void OnFBLoginChanged( bool loggedIn )
	{
		// Grants the reward only when logging in with no reward already recorded, so it is not
		// granted twice. On logout it subtracts the recorded reward. The clamp afterward brings
		// the count back into the 0 to cap range.
		if( !loggedIn || _persistedDataManager.GetLifeReward() <= 0 )
		{
			int totalChange = 0;
			int newReward = 0;
			
			if( loggedIn )
			{
				totalChange = GetFBLifeReward();
				newReward = totalChange;
			}
			else
			{
				totalChange = -_persistedDataManager.GetLifeReward();
				newReward = 0;
			}
			
			AddLives( totalChange, Single.NaN );
			_persistedDataManager.SetLifeReward( newReward );
		}
		ClampLifeCount();
	}
	
	/// <summary>
	/// Get the maximum level where the heart expiration timer will expire if you can't beat it.
	/// </summary>
	public int GetMasterHeartExpirationLevel(bool atCrewGate)
	{
		// Two levels past the level number of the next series.
		return (SharedManagers.levelManager.GetLevelNumberOfNextSeries(atCrewGate)) + 2;
	}
	
	public int GetMasterHeartRemainingLevelCount(bool atCrewGate)
	{
		// Counts one level fewer at a crew gate than elsewhere.
		int crewGateOffset = atCrewGate ? -2 : -1;
		return GetMasterHeartExpirationLevel(atCrewGate) - SharedManagers.levelManager.GetUnlockedLevelNumber() + crewGateOffset;
	}
}
