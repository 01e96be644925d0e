using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CrewGateManager : MonoBehaviour , ABTestable
{	
	private const string ABTestVariableCrewGateTimerVisibility = "crew_gate_timer_visibility";
	private const string ABTestVariableCrewGateTimerDuration = "crew_gate_timer_duration";
	private const string ABTestVariableCrewGateBundleID = "crew_gate_bundle_id";

	private PersistedDataManager _pdm;
	private MetaMapManager _map;
	private LevelManager _levels;

	private int _crewGateCount;
	
	private Dictionary<string, CrewGateTunableData> _crewGateTunables;
	
	private static int? _abTestCrewGateDuration;
	private static bool? _abTestUseCrewGateTimer;
	private static bool? _abTestCrewGateTimerVisible;
	private static MTXBundle _abTestCrewGateBundle = null;

	private static bool _forceMasterHeartCrewGates;


	private static CrewGateManager _instance;
	public static CrewGateManager instance
	{
		get
		{
			return _instance;
		}
	}
	
	void Awake()
	{
		_instance = this;
	}
		
	// Use this for initialization
	void Start()
	{
		_pdm = PersistedDataManager.instance;
		_map = MetaMapManager.instance;
		_levels = SharedManagers.levelManager;
		
		_crewGateCount = _levels.crewGateLevels.Length;
		
		_crewGateTunables = new Dictionary<string, CrewGateTunableData>();
		GetCrewGateTunables();

		SharedManagers.abTestManager.RegisterTestable(this);

		UpdateCrewGateState();

		StartCoroutine(UpdateLoopCoroutine());
	}
	
	void OnDestroy()
	{
		SharedManagers.abTestManager.UnregisterTestable(this);
	}
	
	
	private void GetCrewGateTunables()
	{
		MTXBundle crewGateBundle = SharedManagers.mtxBundleManager.GetSingleItemMTXBundle(StoreItemID.CrewGateA);

        for (int i = 0; i < _crewGateCount; i++ )
        {
			string lvlName = _levels.crewGateLevels[i].unlockedLevelName;
			CrewGateTunableData tunData = new CrewGateTunableData();

			tunData.crewGateBundle = crewGateBundle;

			//Update from GDT
			if (GameDataTunables.IsGameDataTunablesEnabled())
			{
				bool? enabled = null;
				GameDataTunables.IsCrewGateEnabled(lvlName, out enabled);

				bool? showTimer = null;
				GameDataTunables.IsCrewGateTimerShown(lvlName, out showTimer);

				int? friendsRequired = null;
				GameDataTunables.GetCrewGateRequiredFriendsNumber(lvlName, out friendsRequired);

				string bundleID = null;
				GameDataTunables.GetCrewGateBundleID(lvlName, out bundleID);

				int? durationInHours = null;
				GameDataTunables.GetCrewGateTimerDurationInHours(lvlName, out durationInHours);

				MTXBundle tunBundle = crewGateBundle;
				if (!string.IsNullOrEmpty(bundleID))
				{
					tunBundle = SharedManagers.mtxBundleManager.GetMTXBundle(bundleID);
				}

				tunData.isEnabled = (enabled.HasValue && enabled.HasValue) ? enabled.Value : tunData.isEnabled;
				tunData.showTimer = (showTimer.HasValue && showTimer.HasValue) ? showTimer.Value : tunData.showTimer;
				tunData.minRequiredFriends = (friendsRequired.HasValue && friendsRequired.HasValue) ? friendsRequired.Value : tunData.minRequiredFriends;
				tunData.durationInHours = (durationInHours.HasValue && durationInHours.HasValue) ? durationInHours.Value : tunData.durationInHours;

				tunData.crewGateBundle = tunBundle;
			}

			_crewGateTunables[lvlName] = tunData;
        }
	}

	IEnumerator UpdateLoopCoroutine()
	{
		while (true)
		{
			yield return new WaitForSeconds(5f);
			UpdateCrewGateState();
		}
	}
	
	public void UpdateCrewGateState()
	{
		string gateName = _pdm.GetCrewGateName();
		int gateIndex = _levels.GetCrewGateIndexForLevel(gateName);

		bool crewGateActive = !string.IsNullOrEmpty(gateName) && IsCrewGateEnabled (gateName) && !_pdm.IsCrewGateCompleted();
		PDebug.Log("UpdateCrewGateState: gate " + gateName + " index " + gateIndex + " active " + crewGateActive);
		
		if (crewGateActive)
		{
			CrewGateDefinition levelDef = _levels.crewGateLevels[gateIndex];
			
			if (!levelDef.isCrewGateFree && ShouldUseCrewGateTimers())
			{
				string endTimeStr = _pdm.GetCrewGateTimerEndTime();
				
				TimeSpan diff = DateTime.Parse(endTimeStr) - System.DateTime.UtcNow;
				PDebug.Log ("UpdateCrewGateState: end time " + endTimeStr + " remaining " + diff.ToString());
				
				if(diff.CompareTo(TimeSpan.Zero) < 0)
				{	
					PDebug.Log("UpdateCrewGateState: timer elapsed, completing");
					CompleteCrewGate(false, true);
				}
			}

			CrewGateTunableData tunData = _crewGateTunables[levelDef.unlockedLevelName];
			
			List<string> friendsHelped = _pdm.GetCrewGateFacebookIDs();
			if(friendsHelped.Count >= tunData.minRequiredFriends)
			{
				PDebug.Log("UpdateCrewGateState: friend slots full, completing");
				CompleteCrewGate(true, false);
			}
		}
		else
		{
			int newGateIndex = gateIndex + 1;
			if(newGateIndex < _crewGateCount)
			{
				CrewGateDefinition newLevelDef = _levels.crewGateLevels[newGateIndex];
				CrewGateTunableData newTunData = _crewGateTunables[newLevelDef.unlockedLevelName];
				
				if(SharedManagers.levelManager.HasCompletedLevel(newLevelDef.requiredLevelName))
				{
					PDebug.Log ("UpdateCrewGateState: activating gate after completing level " + newLevelDef.requiredLevelName);

					// Turn off unlimited lives before activating the crew gate - only one timer can be displayed at a time
					_pdm.SetUnlimitedLivesActive(false);

					_pdm.ActivateCrewGate(newLevelDef.unlockedLevelName, GetDurationForCrewGate(newLevelDef.unlockedLevelName));

					if (_pdm.HasCompletedAllAvailableContent ()) {
						PDebug.Log ("UpdateCrewGateState: previously completed all available content, completing crew gate for free");
						_pdm.SetHasCompletedAllAvailableContent (false);
						_pdm.MarkCrewGateComplete ();
						_map.uiController.ShowReturningPlayerDialog (OnCrewGateConfirmationClose);
					}

					_pdm.Save();
				}
			}
			else if (SharedManagers.levelManager.HasCompletedLastLevel() && !_pdm.HasCompletedAllAvailableContent ())
			{
				PDebug.Log ("UpdateCrewGateState: completed all available content, show ShowEndOfGameDialog");
				_pdm.SetHasCompletedAllAvailableContent (true);
				_pdm.Save ();
				_map.uiController.ShowEndOfGameDialog();
			}
		}

		UpdateLocalNotification();
		UpdateCrewGateNodes();
	}

	public void UpdateLocalNotification()
	{
		PersistedDataManager pdm = PersistedDataManager.instance;
		LocalNotificationManager notificationManager = LocalNotificationManager.GetInstance();

		if (notificationManager != null)
		{
			bool notificationsEnabled = Preferences.GetPreference("Get full lives notifications");

			if(notificationsEnabled && !pdm.IsCrewGateCompleted() && ShouldUseCrewGateTimers() && !string.IsNullOrEmpty(pdm.GetCrewGateTimerEndTime()))
			{
				DateTime endCrewGateTime = DateTime.Parse(pdm.GetCrewGateTimerEndTime());
				TimeSpan diff = endCrewGateTime - DateTime.UtcNow;
				
				int crewGateSecondsRemaining = (int) diff.TotalSeconds;
				
				LocalNotificationManager.LocalNotificationData localNotificationData = null;

				notificationManager.CancelLocalNotficationCategory((int)LocalNotificationManager.NotificationCategory.CrewGateReady);

				LocalNotificationManager.AndroidNotificationData androidData = new LocalNotificationManager.AndroidNotificationData(notificationManager.GetLocalizedNotificationText(LocalNotificationManager.NotificationCategory.CrewGateReady),
				                                                                                                                    notificationManager.GetLocalizedNotificationText(LocalNotificationManager.NotificationCategory.CrewGateReady),
				                                                                                                                    notificationManager.GetLocalizedNotificationText(LocalNotificationManager.NotificationCategory.CrewGateReady), (int)LocalNotificationManager.NotificationCategory.CrewGateReady, crewGateSecondsRemaining);

				localNotificationData = androidData;
				
				notificationManager.ScheduleLocalNotification(localNotificationData, 0);
			}
			else
			{
				notificationManager.CancelLocalNotficationCategory((int)LocalNotificationManager.NotificationCategory.CrewGateReady);
			}
		}
	}
	
	public void ShowCrewGateDialog(string unlockedLevelName, string crewGateTitle, string crewGateFlavorTextUpper, string crewGateFlavorTextLower)
	{
		if(IsCrewGateActive(unlockedLevelName))
		{
			CrewGateDefinition levelDef = _levels.GetCrewGateDefinitionForLevel(unlockedLevelName);
			
			bool showTimer = _abTestUseCrewGateTimer ?? true;


			bool shouldShowTimer = ShouldShowTimerForCrewGate(unlockedLevelName);

			MTXBundle crewGateBundle = GetBundleForCrewGate(unlockedLevelName);

			_map.uiController.ShowCrewGateDialog (crewGateTitle, crewGateFlavorTextUpper, crewGateFlavorTextLower, levelDef.isCrewGateFree, (!levelDef.isCrewGateFree && showTimer), shouldShowTimer, crewGateBundle, levelDef);
		}
	}

	public void CompleteCrewGate(bool friendsHelped, bool timerElapsed)
	{
		CrewGateDefinition levelDef = _levels.GetCrewGateDefinitionForLevel(_pdm.GetCrewGateName());

		_pdm.MarkCrewGateComplete();
		_pdm.Save();

		_map.uiController.ShowCrewGateConfirmationDialog(friendsHelped, timerElapsed, OnCrewGateConfirmationClose, levelDef.masterNameID);
	}

	private void OnCrewGateConfirmationClose()
	{
		UpdateCrewGateNodes();

		MetaMapNode newNode = MetaMapManager.instance.GetNodeForLevel (_pdm.GetCrewGateName());
		newNode.SetLocked(false);

		MetaMapManager.allowAutoload = true;	//reset value after locking
		MetaMapManager.instance.DoPlayerIndicatorUpdate(true);
	}

	public void UpdateCrewGateNodes()
	{
		_map.UpdateAllCrewGates();
	}
	
	public bool IsCrewGateEnabled(string unlockedLevelName)
	{
		bool? crewGateEnabled = null;
		if(GameDataTunables.IsGameDataTunablesEnabled())
		{
			GameDataTunables.IsCrewGateEnabled(unlockedLevelName, out crewGateEnabled );
		}

		return (!crewGateEnabled.HasValue || (crewGateEnabled.HasValue && crewGateEnabled.Value));
	}

	public bool IsCrewGateActive (string unlockedLevelName)
	{
		return GetCrewGateState (unlockedLevelName) == MetaMapCrewGate.CrewGateState.Ready;
	}

	public MetaMapCrewGate.CrewGateState GetCrewGateState(string unlockedLevelName)
	{
		int gateIndex = _levels.GetCrewGateIndexForLevel (unlockedLevelName);

		if (gateIndex < 0)
		{
			return MetaMapCrewGate.CrewGateState.Invalid;
		}

		string currentGateName = _pdm.GetCrewGateName();
		int currentGateIndex = _levels.GetCrewGateIndexForLevel(currentGateName);
		bool gateIsComplete = string.IsNullOrEmpty(currentGateName) || (!string.IsNullOrEmpty(currentGateName) && _pdm.IsCrewGateCompleted());

		if (gateIndex < currentGateIndex)
		{
			return MetaMapCrewGate.CrewGateState.Complete;
		}

		if (gateIsComplete)
		{
			if (gateIndex == currentGateIndex)
			{
				return MetaMapCrewGate.CrewGateState.Complete;
			}
			else if (gateIndex == currentGateIndex + 1)
			{
				return MetaMapCrewGate.CrewGateState.Locked;
			}
			else
			{
				return MetaMapCrewGate.CrewGateState.Hidden;
			}
		}
		else
		{
			if (gateIndex == currentGateIndex)
			{
				return MetaMapCrewGate.CrewGateState.Ready;
			}
			else
			{
				return MetaMapCrewGate.CrewGateState.Hidden;
			}
		}
	}

	public void SendCrewGateFunnelEvent(string unlockedLevelName, string blocked_action = "", string open_action = "", string open_source = "")
	{
		CrewGateDefinition levelDef = _levels.GetCrewGateDefinitionForLevel(unlockedLevelName);
		
		const string placement = "map";
		string timer_visibility = "none";
		string timer_duration = "0";
		
		if (!levelDef.isCrewGateFree && ShouldUseCrewGateTimers())
		{
			timer_visibility = ShouldShowTimerForCrewGate(unlockedLevelName) ? "visible" : "invisible";
			timer_duration = GetDurationForCrewGate(unlockedLevelName).ToString();
		}

		MetricsManager.SendEADPCustomEvents ("2650", placement, blocked_action, open_action, open_source, timer_visibility, timer_duration);
	}

	public int GetDurationForCrewGate(string unlockedLevelName)
	{
		if (_abTestCrewGateDuration.HasValue)
		{
			return _abTestCrewGateDuration.Value;
		}

		return _crewGateTunables[unlockedLevelName].durationInHours;
	}

	public MTXBundle GetBundleForCrewGate(string unlockedLevelName)
	{
		if (_abTestCrewGateBundle != null)
		{
			return _abTestCrewGateBundle;
		}

		return _crewGateTunables[unlockedLevelName].crewGateBundle;
	}
	
	public bool ShouldUseCrewGateTimers()
	{
		return (!_abTestUseCrewGateTimer.HasValue || _abTestUseCrewGateTimer.Value);
	}

	public bool ShouldShowTimerForCrewGate(string unlockedLevelName)
	{
		if (!ShouldUseCrewGateTimers())
		{
			return false;
		}

		if (_abTestCrewGateTimerVisible.HasValue)
		{
			return _abTestCrewGateTimerVisible.Value;
		}

		return _crewGateTunables[unlockedLevelName].showTimer;
	}

	public string GetABTestResourceID()
	{
		return null;
	}

	public void ApplyABTestVariables(Dictionary<string, string> variables)
	{
		string testValue = string.Empty;

		if(variables.TryGetValue(ABTestVariableCrewGateTimerVisibility, out testValue ))
		{
			int crewGateTimerSetting = 0;
			if(ABTestManager.TryConvertValueAbsolute(testValue, ref crewGateTimerSetting, 0))
			{
				switch(crewGateTimerSetting)
				{
				case 0:
					_abTestUseCrewGateTimer = true;
					_abTestCrewGateTimerVisible = false;
					break;
				case 1:
					_abTestUseCrewGateTimer = true;
					_abTestCrewGateTimerVisible = true;
					break;
				case 2:
					_abTestUseCrewGateTimer = false;
					_abTestCrewGateTimerVisible = false;
					break;
				}
			}
		}

		if(variables.TryGetValue(ABTestVariableCrewGateTimerDuration, out  testValue ))
		{
			int crewGateTimerDuration = 0;
			if(ABTestManager.TryConvertValueAbsolute(testValue, ref crewGateTimerDuration, 0))
			{
				_abTestCrewGateDuration = crewGateTimerDuration;
			}
		}
		if(variables.TryGetValue(ABTestVariableCrewGateBundleID, out  testValue ))
		{
			_abTestCrewGateBundle = SharedManagers.mtxBundleManager.GetMTXBundle(testValue);
		}
	}
}
