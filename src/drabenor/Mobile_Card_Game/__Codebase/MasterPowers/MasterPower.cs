using System;
using UnityEngine;
using TouchScript.Gestures;

/// <summary>
/// Base class for master powers. It counts turns through the shot lifecycle: OnShotSetup, then
/// OnBallShot, then OnShotEnd.
/// </summary>
public abstract class MasterPower : MonoBehaviour
{
	#region Public Member Data
	public string masterName;
	public MasterPowersManager.MasterPowerID masterPowerID;
	public string powerName; // For canvas description
	public int numberOfTurnsActive;
	public int superMasterTurnsActive;
	public MasterPowerType powerType; // Type of power... tells us how to activate/deactivate it
	public GameObject characterPrefab;
	public bool isCharacterAnimationFacingRight;
	public int _turnsLeftWithMasterPower;
	public string promptString;
	public string unlockedAtLevel;
	public string customShooterClipName;
	public UIAtlas portraitAtlas;
	public string winPortraitSprite;
	public string lossPortraitSprite;
	public bool isBossPower;
	public bool useCustomGuide;
	public GuideParams customGuideParams;
	#endregion


	#region Protected Member Data
	protected bool _isActiveDuringShot = false; // True on an Active, For Shot power (Power Is Active || Power Started And Ended This Shot)
	protected bool _activeDuringThisShot = false; // True if power applies to this shot (accounts for power start/stop timing)
	protected bool _wasNewlyActivatedDuringThisShot = false; // For deactivation and cleanup-- power shot was turned on during this shot, if false, likely not our callback that shot 
	protected bool _wasActiveAtStartOfShot = false;
	protected bool _isSuperPower = false;
	#endregion


	#region Private Member Data
	private bool _addedTurnsThisTurn = false;
	private Bucket _bucket;
	private string _localizedName;
	private string _localizedPowerName;
	#endregion


	#region Public Functions
	public void SetupMasterMainAnimation(bool destroyPreviousAnimation = false)
	{
		if(characterPrefab == null)
		{
			return;
		}
		ShooterCharacter shooterCharacter = Managers.objectRegistry.primaryShooter.GetComponent<ShooterCharacter>();
		shooterCharacter.SetupCharacter(this, destroyPreviousAnimation);
	}

	public void SetupMasterFeverTVAnimation()
	{
		Managers.objectRegistry.masterTVScreen.SetupCharacter(characterPrefab);
	}

	protected void HideBucket()
	{
		GetBucket().GoAway();
	}

	protected void RestoreBucket()
	{
		GetBucket().ComeBack();
	}

	protected Bucket GetBucket()
	{
		if(_bucket == null)
		{
			_bucket = Managers.objectRegistry.bucket;
		}
		return _bucket;
	}
	
	/// <summary>
	/// IMMEDIATE powers never count as active. ACTIVE_FOR_TURNS also counts the shot it was
	/// activated in; ACTIVE_FOR_TURNS_STARTING_NEXT_SHOT only counts once a shot setup marks it
	/// active.
	/// </summary>
	public virtual bool IsActive()
	{
		switch(powerType)
		{
			case MasterPowerType.IMMEDIATE:
				return false;
			case MasterPowerType.ACTIVE_FOR_TURNS:
				return _activeDuringThisShot || _wasNewlyActivatedDuringThisShot;
			case MasterPowerType.ACTIVE_FOR_TURNS_STARTING_NEXT_SHOT:
				return _activeDuringThisShot;
			case MasterPowerType.ACTIVE_FOR_THIS_SHOT:
				return _isActiveDuringShot;
		}
		
		return false;
	}

	public void ActivatePower(Peg activatingPeg, PhysShape activatingCollider)
	{
		ActivationHelper(activatingPeg, activatingCollider, numberOfTurnsActive, false);
	}

	public void ActivateSuperPower(Peg activatingPeg, PhysShape activatingCollider)
	{
		ActivationHelper(activatingPeg, activatingCollider, superMasterTurnsActive, true);
	}

	private void ActivationHelper(Peg activatingPeg, PhysShape activatingCollider, int numberOfTurns, bool isSuperPower)
	{
		// Read before any state changes, so ActivationSetup runs only on the first activation.
		// Reactivating an active ACTIVE_FOR_TURNS power adds one extra turn: 3 becomes 4.
		var isActiveNow = IsActive();
		switch(powerType)
		{
			case MasterPowerType.ACTIVE_FOR_THIS_SHOT:
				// Power only applies to the current shot
				_isActiveDuringShot = true;
				break;
			case MasterPowerType.ACTIVE_FOR_TURNS:
				// Add another turn if already active, otherwise do the usual thing 
				ActivateForAdditionalTurns(numberOfTurns + (isActiveNow ? 1 : 0));
				break;
			case MasterPowerType.ACTIVE_FOR_TURNS_STARTING_NEXT_SHOT:
				// Since the power doesn't trigger in the current shot, just add turns
				ActivateForAdditionalTurns(numberOfTurns);
				break;
		}

		_wasNewlyActivatedDuringThisShot = !_wasActiveAtStartOfShot;
		_isSuperPower = isSuperPower;
		if(!isActiveNow)
		{
			// Initial activation callback
			ActivationSetup(activatingPeg, activatingCollider);
		}
	}

	public virtual void ActivationSetup(Peg activatingPeg, PhysShape activatingCollider)
	{
	}

	public virtual void DeactivatePower()
	{
	}

	public virtual void SetTurnsLeft(int turnsLeft)
	{
		_turnsLeftWithMasterPower = turnsLeft;
	}

	protected void ActivateForAdditionalTurns(int nTurns = 3) // Note that since this may get called in the middle of a shot, and
	{ // we use this variable to tell how long the power is active, the power remains active during the activating shot.
		_turnsLeftWithMasterPower += nTurns;
		if(!_addedTurnsThisTurn && !_wasActiveAtStartOfShot)
		{
			// Turns left doesn't get set until after the setup callback, so take note that we added power here
			_addedTurnsThisTurn = true;
		}
		Managers.objectRegistry.primaryShooter.UpdateMasterPowerCounter();
	}

	public int GetNumberOfTurnsLeftActive()
	{
		return _turnsLeftWithMasterPower;
	}

	public virtual void OnShotSetup()
	{
		_wasNewlyActivatedDuringThisShot = false;
		// Requires turns left and BossWillBeControllingShooter matching isBossPower;
		// WillBeActiveDuringNextShot applies the same rule.
		_activeDuringThisShot = _turnsLeftWithMasterPower > 0 && BossWillBeControllingShooter() == isBossPower;
	}

	public virtual void OnBallShot(bool fromPrimaryShooter)
	{
		// Don't respond to velvet/sneaky shots
		if(!fromPrimaryShooter)
		{
			return;
		}

		// Latched at firing, not at setup; only primary shots spend a turn, and the count never
		// drops below 0.
		_wasActiveAtStartOfShot = _activeDuringThisShot;
		if(_wasActiveAtStartOfShot)
		{
			if(_turnsLeftWithMasterPower != 0)
			{
				PDebug.Log("Turns left with " + powerName + ": " + (_turnsLeftWithMasterPower - 1));
			}
			_turnsLeftWithMasterPower = Math.Max(_turnsLeftWithMasterPower - 1, 0);
			Managers.objectRegistry.primaryShooter.UpdateMasterPowerCounter();
		}
	}

	public virtual void OnShotEnd()
	{
		if(powerType == MasterPowerType.ACTIVE_FOR_THIS_SHOT)
		{
			_isActiveDuringShot = false;
		}
		_addedTurnsThisTurn = false;
		// Runs at every shot end while no turns remain, not only on the shot that used the last
		// turn.
		if(_turnsLeftWithMasterPower == 0)
		{
			DeactivatePower();
		}
	}
	#endregion


	#region Protected Functions
	protected bool BossWillBeControllingShooter()
	{
		var bossBattleManager = Managers.bossBattleManager;
		// True only during a boss battle while the boss is not controlling the shooter.
		return bossBattleManager.isBossBattleActive && !bossBattleManager.isBossControllingShooter;
	}

	protected bool WillBeActiveDuringNextShot()
	{
		return _turnsLeftWithMasterPower > 0 && BossWillBeControllingShooter() == isBossPower;
	}
	#endregion


	#region Gesture Functions
	public virtual void OnTapGesture(TapGesture tapGesture) // Single tap
	{
	}

	public virtual void OnPressGesture(PressGesture pressGesture)
	{
	}

	public virtual void OnReleaseGesture(ReleaseGesture releaseGesture) // Called on finger UP
	{
	}

	public virtual void OnFlickGesture(FlickGesture flickGesture)
	{
	}

	public virtual void OnPanGesture(PanGesture panGesture)
	{
	}
	#endregion

	#region String Access Helpers
	public string GetLocalizedName()
	{
		// Cached after the first lookup, so a later change to masterName is not reflected.
		if(_localizedName == null)
			_localizedName = SharedManagers.localizationManager.GetLocalizedString(masterName);
		return _localizedName;
	}
	
	public string GetLocalizedPowerName()
	{
		if(_localizedPowerName == null)
			_localizedPowerName = SharedManagers.localizationManager.GetLocalizedString(masterName + "PowerID");
		return _localizedPowerName;
	}
	
	#endregion String Access Helpers
	
}
