/*
 * When the board reports a completed shot, picks a feedback image by the shot's ball score plus
 * style points and shows it, with no feedback at all while fever mode is active. A caller can hold
 * feedback back with a condition: the pending call is handed to InvokeWhenConditionIsTrue with
 * that condition, and the condition is cleared once the call runs. A shown image also makes the
 * shooter play the excited animation if no master power is active and a default master power is
 * set.
 */
using UnityEngine;
using System;

public class ScoreFeedbackManager : MonoBehaviour
{
	public GameObject[] feedbackPrefabs;
	public int[] feedbackThresholds;
	public float feedbackDuration;

	private Func<bool> _delayCondition;
	
#region MONO
	
	private void Awake()
	{
		Managers.boardManager.OnStateChanged += ShowFeedbackForCurrentShotScore;
	}

#endregion

	public void DelayFeedbackUntil(Func<bool> condition)
	{
		_delayCondition = condition;
	}
	
	public void ShowFeedbackForCurrentShotScore(BoardManager.State currentState)
	{
		if (currentState == BoardManager.State.ShotComplete) {
			int currentScore = Managers.scoreManager.ballScore + Managers.scoreManager.ballStylePoints;
			ShowFeedbackForScore(currentScore);
		}
	}
	
	public void ShowFeedbackForScore(int score)
	{
		if (Managers.feverManager.IsFeverModeActive()) {
			return;
		}
		if (_delayCondition != null && !_delayCondition()) {
			this.InvokeWhenConditionIsTrue(()=>{
				ShowFeedbackForScore(score);
				_delayCondition = null;
			}, _delayCondition);
			return;
		}
		GameObject prefab = null;
		// Keeps the prefab of the last threshold the score reaches and stops at the first it
		// misses; with thresholds 1000, 5000, 20000 and a score of 6000 the second prefab is
		// chosen, and below 1000 nothing is shown.
		for (int i = 0; i < feedbackThresholds.Length; i++) {
			if (score < feedbackThresholds[i]) {
				break;
			}
			prefab = feedbackPrefabs[i];
		}
		if (prefab != null) {
			var masterPowerMgr = Managers.masterPowersManager;
			Managers.effectManager.DisplayFeedbackImage(prefab, prefab.transform.position, feedbackDuration, false, 0.65f);
			if (!masterPowerMgr.currentMasterPower.IsActive() && masterPowerMgr.defaultMasterPowerID != MasterPowersManager.MasterPowerID.NONE) {
				Managers.objectRegistry.primaryShooter.character.PlayAnimationState(CharacterAnimation.State.ShooterExcited, false);
			}
		}
	}
}
