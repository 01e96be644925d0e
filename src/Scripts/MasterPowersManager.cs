/*
 * Tracks which master power is current and forwards shot events to it. The powers are MasterPower
 * components on the object tagged "masters", and during a boss battle the events go to the
 * battle's player and boss powers instead. Awake builds an ID-to-power lookup and selects the
 * default master. Selecting a master and deserializing raise OnMasterChanged, while Update polls
 * the current power each frame and turns changes in its active state into activate and deactivate
 * events. ActivateCurrentPower fires the regular or super activation and shows localized floating
 * text at the peg. Serialize and Deserialize must keep the same order, because the turn counter
 * follows the base data.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using TouchScript;
using TouchScript.Gestures;
using TouchScript.Events;

public class MasterPowersManager : PeggleSerializableManager
{
	/// <summary>
	/// Values are not contiguous, and powers only holds an entry for an ID that some component on
	/// the "masters" object reports as its masterPowerID.
	/// </summary>
	public enum MasterPowerID
	{
		NONE = 0,
		BJORN = 1,
		EVIL_BJORN = 2,
		BLUE_YOURSELF = 3,
		DRAGGABLE_BUCKET = 5,
		JIMMY = 8,
		SPAWN_SHOOTERS = 9,
		SUPER_SLIME = 12,
		SONIC_SCREAM = 13,
		GROWING_BALL = 14,
	}

	/// <summary>
	/// Selected in Awake. IsActive also reports it as active whenever activateForEntireLevel is
	/// set.
	/// </summary>
	public MasterPowerID defaultMasterPowerID;
	public bool activateForEntireLevel;		// if true, the Master is activated even outside the context of a shot.
	public GameObject touchTargetPrefab;

	public event Action OnMasterChanged;
	public event Action OnMasterPowerActivate;
	public event Action OnMasterPowerDeactivate;

	/// <summary>
	/// Filled once in Awake. If two components share an ID, the later one in GetComponents order
	/// overwrites the earlier entry.
	/// </summary>
	private Dictionary<MasterPowerID, MasterPower> powers; 
	
	private MasterPower _currentMasterPower;
	public MasterPower currentMasterPower 
	{
		get { return _currentMasterPower; }
	}
	
	private bool _isSuperMasterEnabled = false;
	/// <summary>
	/// Last observed activity of the current power, compared in Update so events fire only on
	/// transitions.
	/// </summary>
	private bool _masterPowerActive = false;
	/// <summary>
	/// Created by the first SetTouchTargetEnabled(true), then reused and toggled.
	/// </summary>
	private MasterPowerInShotTouchTargetController _touchTarget;

	public override PeggleSerializableManager.SerializableManagerType serializableType {get{ return PeggleSerializableManager.SerializableManagerType.MasterPowersManager;}}
	
	protected override void Awake()
	{
		base.Awake();
		
		GameObject obj = GameObject.FindGameObjectWithTag("masters");
		
		MasterPower[] powerArray = obj.GetComponents<MasterPower>();
		
		powers = new Dictionary<MasterPowerID, MasterPower>();
		
		for (int i = 0; i < powerArray.Length; i++)
		{
			powers[powerArray[i].masterPowerID] = powerArray[i];
		}
		
		// Selecting here means _currentMasterPower is set before Update first reads it.
		SetCurrentMaster(defaultMasterPowerID);

		Managers.boardManager.OnStateChanged += OnBoardStateChanged;
	}

    /// <summary>
    /// Edge detection. On the first frame the power reports active, OnMasterPowerActivate fires
    /// once. Nothing more fires until a frame where it reports inactive, which fires
    /// OnMasterPowerDeactivate.
    /// </summary>
    public void Update()
    {
		if(!_masterPowerActive && _currentMasterPower.IsActive())
		{
			if(OnMasterPowerActivate != null)
				OnMasterPowerActivate();
			
			_masterPowerActive = true;
		}
		else if(_masterPowerActive && !_currentMasterPower.IsActive())
		{
			if(OnMasterPowerDeactivate != null)
				OnMasterPowerDeactivate();
			
			_masterPowerActive = false;
		}
    }
	
	/// <summary>
	/// The previous power is deactivated first if still active. If the new power already reports
	/// active, ActivationSetup is rerun with no peg or collider. _masterPowerActive is not reset
	/// here, so the next Update compares the new power against the old power's last state.
	/// </summary>
	public MasterPower SetCurrentMaster(MasterPowerID masterPowerID, bool destroyPreviousAnimation = false)
	{
		if (_currentMasterPower != null && _currentMasterPower.IsActive())
		{
			_currentMasterPower.DeactivatePower();
		}
		
		_currentMasterPower = powers[masterPowerID];
		
		_currentMasterPower.SetupMasterMainAnimation(destroyPreviousAnimation);
		
		if (_currentMasterPower.IsActive())
		{
			_currentMasterPower.ActivationSetup(null, null);		
		}
		
		if(OnMasterChanged != null)
			OnMasterChanged();

		return _currentMasterPower;
	}
	
	public void SetSuperMasterEnabled(bool enabled)
	{
		_isSuperMasterEnabled = enabled;
	}

	private void OnBoardStateChanged(BoardManager.State newState)
	{
		if(newState == BoardManager.State.ObjectiveBanner)
		{
			_currentMasterPower.SetupMasterFeverTVAnimation();	
		}
	}
	
	/// <summary>
	/// Walks components in GetComponents order and picks the one after the current master. With A,
	/// B, C and C current, the loop finds no later entry, so the wrap-around selects A.
	/// </summary>
	public void SwitchToNextMaster()
	{
		GameObject obj = GameObject.FindGameObjectWithTag("masters");

		MasterPower[] powerArray = obj.GetComponents<MasterPower>();

		bool gotMatch = false;
		for (int i = 0; i < powerArray.Length; i++)
		{
			if (gotMatch)
			{
				SetCurrentMaster(powerArray[i].masterPowerID);
				return;
			}
			if (powerArray[i].masterPowerID == currentMasterPower.masterPowerID)
			{
				gotMatch = true;
			}
		}

		// If we get here, we need to wrap around to the first one.
		SetCurrentMaster(powerArray[0].masterPowerID);
	}

	/// <summary>
	/// Sorts every enum value by unlock level, then keeps non-boss powers whose unlock level is
	/// non-empty and not locked in persisted data. Powers with an empty unlock level are excluded
	/// here, although IsMasterUnlocked treats them as unlocked.
	/// </summary>
	public List<MasterPowerID> GetPlayableMasterPowerIDs()
	{
		List<MasterPowerID> playableMasterPowerIDs = new List<MasterPowerID>();

		MasterPowerID[] allMasterPowerIDs = (MasterPowerID[])Enum.GetValues(typeof(MasterPowerID));
		Array.Sort(allMasterPowerIDs, CompareMasterPowerIDsByUnlockLevel);

		PersistedDataManager pdm = PersistedDataManager.instance;

		for (int i = 0, c = allMasterPowerIDs.Length; i < c; i++)
		{
			MasterPowerID masterPowerID = allMasterPowerIDs[i];

			// Is this one of the playable masters?

			MasterPower masterPower = powers[masterPowerID];
			if (masterPower == null)
			{
				continue;
			}

			if (masterPower.isBossPower)
			{
				continue;
			}

			string unlockedAtLevel = masterPower.unlockedAtLevel;
			if (string.IsNullOrEmpty(unlockedAtLevel))
			{
				continue;
			}

			// Is the master unlocked?

			if (pdm.IsLevelLocked(unlockedAtLevel))
			{
				continue;
			}

			// Add it to the list of playable masters.

			playableMasterPowerIDs.Add(masterPowerID);
		}

		return playableMasterPowerIDs;
	}

	/// <summary>
	/// Static, so it reaches the manager through Managers. An ID with no power or an empty unlock
	/// level sorts before the other. Otherwise the level strings are compared as text under the
	/// current culture, not as numbers.
	/// </summary>
	private static int CompareMasterPowerIDsByUnlockLevel(MasterPowerID id1, MasterPowerID id2)
	{
		MasterPowersManager mpm = Managers.masterPowersManager;

		MasterPower mp1 = mpm.GetMasterPower(id1);
		MasterPower mp2 = mpm.GetMasterPower(id2);

		if (mp1 == null || string.IsNullOrEmpty(mp1.unlockedAtLevel))
		{
			return -1;
		}
		if (mp2 == null || string.IsNullOrEmpty(mp2.unlockedAtLevel))
		{
			return 1;
		}

		return string.Compare(mp1.unlockedAtLevel, mp2.unlockedAtLevel);
	}

	/// <summary>
	/// Returns false until Awake has built powers. For the default master with
	/// activateForEntireLevel set, this returns true whatever the power's own state.
	/// </summary>
	public bool IsActive(MasterPowerID masterPowerID)
	{
		if (powers == null)
		{
			return false;
		}

		MasterPower mp = powers[masterPowerID];
		if (mp != null)
		{
			if (activateForEntireLevel && masterPowerID == defaultMasterPowerID)
			{
				return true;
			}
			return mp.IsActive();
		}
		return false;
	}

	/// <summary>
	/// An empty unlock level means the master is available from the start.
	/// </summary>
	public bool IsMasterUnlocked(MasterPowerID masterPowerID)
	{
		MasterPower mp = powers[masterPowerID];
		if (mp != null)
		{
			string levelUnlocked = mp.unlockedAtLevel;

			if (string.IsNullOrEmpty(levelUnlocked))
			{
				return true;
			}
			else
			{
				return !PersistedDataManager.instance.IsLevelLocked(levelUnlocked);
			}
		}
		return false;
	}
	
	public MasterPower GetMasterPower(MasterPowerID masterPowerID)
	{
		return powers[masterPowerID];
	}

	/// <summary>
	/// activatingPeg must be non-null, since its position places the text. For other power types
	/// the turn word is plural only above one turn: 3 turns use "TurnPluralID", while 1 or 0 use
	/// the singular key. The text starts 0.1 units along Vector3.back from the peg and tweens 1
	/// unit up over 1 second.
	/// </summary>
	public void ActivateCurrentPower(Peg activatingPeg, PhysShape activatingCollider)
	{
		if(_isSuperMasterEnabled)
		{
			currentMasterPower.ActivateSuperPower(activatingPeg, activatingCollider);
		}
		else
		{
			currentMasterPower.ActivatePower(activatingPeg, activatingCollider);
		}

		//world position
		Vector3 positionInteger = activatingPeg.transform.position + Vector3.back * 0.1f;
		Vector3 eventTextTargetPosition = positionInteger + new Vector3(0, 1, 0);

		string textToUse = null;
		if (currentMasterPower.powerType == MasterPowerType.AUTO_ON_GREEN || currentMasterPower.powerType == MasterPowerType.ACTIVE_FOR_THIS_SHOT)
		{
			textToUse = currentMasterPower.GetLocalizedPowerName().ToUpper() + "\n" + SharedManagers.localizationManager.GetLocalizedString("ActivatedID");
		}
		else
		{
			string nextFormatStr = SharedManagers.localizationManager.GetLocalizedString("NextFormatStrID");
			textToUse = string.Format(nextFormatStr, 
				                      currentMasterPower.GetLocalizedPowerName().ToUpper(), 
				                      currentMasterPower.GetNumberOfTurnsLeftActive(),
			                          SharedManagers.localizationManager.GetLocalizedString(currentMasterPower.GetNumberOfTurnsLeftActive() > 1 ? "TurnPluralID" : "TURNTurnSingularID") );
		}

		GameTextController gameText = Managers.gameTextManager.ActivateGameText(textToUse, positionInteger, Managers.objectRegistry.scoreUI.scoreDisplayTime, ObjectPoolManager.PoolType.GameText_GreenPeg);
		gameText.SetPositionTween(positionInteger, eventTextTargetPosition, 1.0f);
	}
	
	/// <summary>
	/// During a boss battle both the player and boss powers get the call and the current master
	/// does not. OnBallShot and OnShotEnd follow the same split.
	/// </summary>
	public void OnShotSetup()
	{
		BossBattleManager bossBattleManager = Managers.bossBattleManager;

		if (bossBattleManager.isBossBattleActive)
		{
			bossBattleManager.playerMasterPower.OnShotSetup();
			bossBattleManager.bossMasterPower.OnShotSetup();
		}
		else
		{
            currentMasterPower.OnShotSetup();
		}
	}

	public void OnBallShot(bool fromPrimaryShooter)
	{
		BossBattleManager bossBattleManager = Managers.bossBattleManager;

		if (bossBattleManager.isBossBattleActive)
		{
			bossBattleManager.playerMasterPower.OnBallShot(fromPrimaryShooter);
			bossBattleManager.bossMasterPower.OnBallShot(fromPrimaryShooter);
		}
		else
		{
			currentMasterPower.OnBallShot(fromPrimaryShooter);
		}
	}

	public void OnShotEnd()
	{
		BossBattleManager bossBattleManager = Managers.bossBattleManager;

		if (bossBattleManager.isBossBattleActive)
		{
			bossBattleManager.playerMasterPower.OnShotEnd();
			bossBattleManager.bossMasterPower.OnShotEnd();
		}
		else
		{
			currentMasterPower.OnShotEnd();
		}
	}

	/// <summary>
	/// Reparenting through transform.parent keeps world scale, so the prefab's local scale is
	/// reapplied afterwards. Disabling before any target exists does nothing.
	/// </summary>
	public void SetTouchTargetEnabled(bool isEnabled)
	{
		if (isEnabled)
		{
			if (_touchTarget == null)
			{
				GameObject instance = Instantiate(touchTargetPrefab) as GameObject;
				instance.transform.parent = Managers.objectRegistry.levelObjectsTransform;
				instance.transform.localScale = touchTargetPrefab.transform.localScale;
				_touchTarget = instance.GetComponent<MasterPowerInShotTouchTargetController>();
			}
			_touchTarget.gameObject.SetActive(true);
			_touchTarget.Activate(_currentMasterPower);
		}
		else if (_touchTarget != null)
		{
			_touchTarget.Deactivate();
			_touchTarget.gameObject.SetActive(false);
		}
	}

	public override void Serialize(BinaryWriter writer)
	{
		// Save currentMaster, saving done before we do this
		base.Serialize(writer);

		// Save the value of our counters
		writer.Write(_currentMasterPower._turnsLeftWithMasterPower);
	}
	
	public override void Deserialize(BinaryReader reader)
	{
		// Load currentMaster, loading done before we do this
		base.Deserialize(reader);
		
		// Load our counters
		int turnsLeft = reader.ReadInt32();
		// Applies the turn count to whichever power is current after the base data has loaded.
		_currentMasterPower.SetTurnsLeft(turnsLeft);
		
		// Listeners are notified because the restored turn count may differ from what they last
		// saw.
		if(OnMasterChanged != null)
			OnMasterChanged();
	}
}
