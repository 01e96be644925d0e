/*
 * A boost that lends the BJORN master power for numberOfTurns shots. Activate turns the power on,
 * sets its turn count and subscribes to finished shots. After each shot, both the power's counter
 * and _turnsRemaining drop by one, and the handler unsubscribes when _turnsRemaining reaches zero.
 * Deactivate sets the power's turns to zero and unsubscribes.
 */
using UnityEngine;

public class SuperGuideBoost : Boost
{
	private bool _activated;
	
	public int numberOfTurns;

	public override Boost.BoostType boostType
	{
		get
		{
			return Boost.BoostType.SuperGuide;
		}
	}
	
	private int _turnsRemaining;

	#region implemented abstract members of Boost

	public override void Activate()
	{
		_turnsRemaining = numberOfTurns;
		_activated = true;
		
		MasterPower masterPower = Managers.masterPowersManager.GetMasterPower(MasterPowersManager.MasterPowerID.BJORN);
		masterPower.ActivatePower(null, null);
		masterPower.SetTurnsLeft(numberOfTurns);
		masterPower.OnShotSetup();

		Managers.boardManager.OnShotFinished += OnShotFinished;
	}

	private void OnShotFinished(Ball ball, bool ballInBucket, bool coinFlipShot)
	{
		MasterPower masterPower = Managers.masterPowersManager.GetMasterPower(MasterPowersManager.MasterPowerID.BJORN);
		// Reads the power's own counter, so both counters fall together. Example: numberOfTurns 3
		// gives 2, 1, then 0, and the handler unsubscribes.
		int turnsLeft = masterPower.GetNumberOfTurnsLeftActive();
		turnsLeft -= 1;
		masterPower.SetTurnsLeft(turnsLeft);
		masterPower.OnShotSetup();
		
		_turnsRemaining--;
		if(_turnsRemaining == 0)
		{
			Managers.boardManager.OnShotFinished -= OnShotFinished;
			_activated = false;
		}
	}
	
	public override bool CanActivate()
	{
		// Blocked while BJORN, SONIC_SCREAM or SUPER_SLIME is active.
		return Managers.masterPowersManager.IsActive(MasterPowersManager.MasterPowerID.BJORN) == false &&
			Managers.masterPowersManager.IsActive(MasterPowersManager.MasterPowerID.SONIC_SCREAM) == false &&
				Managers.masterPowersManager.IsActive(MasterPowersManager.MasterPowerID.SUPER_SLIME) == false;
	}

	public override void Deactivate()
	{
		_activated = false;
		
		MasterPower masterPower = Managers.masterPowersManager.GetMasterPower(MasterPowersManager.MasterPowerID.BJORN);
		masterPower.SetTurnsLeft(0);
		masterPower.OnShotSetup();
		
		Managers.boardManager.OnShotFinished -= OnShotFinished;
	}

	public override bool CanDeactivate()
	{
		// The player can never deactivate this boost.
		return false;
	}

	#endregion
}
