using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The stage-remix spinner shown before the first shot of a stage-remix level: it spins for spinTime, then picks
/// one of the player's playable masters at random and makes it the level's master. Its Play button (enabled once
/// the spin is over) raises OnPlay and closes the dialog.
/// </summary>
public class StageRemixSpinDialog : MonoBehaviour
{
	public float spinTime = 2.0f;

	public event Action OnPlay;

	private bool _spinComplete;

	private void Start()
	{
		StartCoroutine(Spin());
	}

	private IEnumerator Spin()
	{
		yield return new WaitForSeconds(spinTime);

		MasterPowersManager masterPowersManager = Managers.masterPowersManager;
		List<MasterPowersManager.MasterPowerID> masterPowerIDs = masterPowersManager.GetPlayableMasterPowerIDs();
		masterPowerIDs.Remove(MasterPowersManager.MasterPowerID.NONE);
		if (masterPowerIDs.Count > 0)
		{
			masterPowersManager.SetCurrentMaster(masterPowerIDs[UnityEngine.Random.Range(0, masterPowerIDs.Count)]);
		}

		_spinComplete = true;
	}

	public void OnPlayButtonRelease()
	{
		if (!_spinComplete)
		{
			return;
		}

		if (OnPlay != null)
		{
			OnPlay();
		}

		Destroy(gameObject);
	}
}
