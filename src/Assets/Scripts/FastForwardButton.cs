/*
 * Holding the button eases the physics time-step modifier from its current value up to the
 * fast-forward modifier with an iTween value tween. Releasing it eases the modifier back to 1,
 * then restores the default time step. Presses only take effect while the board is ready to shoot
 * and fever is in its default state. A board state change that ends that condition while the
 * button is held acts as a release.
 */
using UnityEngine;
using System.Collections;

public class FastForwardButton : MonoBehaviour
{
	private const string FastForwardTweenInName = "FastForwardTweenIn";
	private const string FastForwardTweenOutName = "FastForwardTweenOut";

	private bool _buttonIsDown = false;

	void Start()
	{
		tk2dUIItem item = GetComponent<tk2dUIItem>();
		item.OnDown += OnDown;
		item.OnUp += OnUp;
		Managers.boardManager.OnStateChanged += OnBoardStateChanged;
	}

	private void OnBoardStateChanged(BoardManager.State currentState)
	{
		// if button is down and fast forward is no longer allowed, trigger up event
		if (_buttonIsDown && !CanDoFastForward())
		{
			OnUp();
		}
	}

	private bool CanDoFastForward()
	{
		BoardManager.State state = Managers.boardManager.state;
		return (state == BoardManager.State.ReadyToShoot || state == BoardManager.State.ReadyToShootFromSecondaryCannon) && Managers.feverManager.state == FeverManager.State.Default;
	}

	private void OnDown()
	{
		if (CanDoFastForward())
		{
			if (!_buttonIsDown)
			{
				// Counts a press only on the change from up to down, so repeated down events while
				// held add nothing.
				MetricsManager.telemetry_ffc++;
			}
			_buttonIsDown = true;
			DoFastForwardTween(true);
		}
	}

	private void OnUp()
	{
		_buttonIsDown = false;
		DoFastForwardTween(false);
	}

	private void DoFastForwardTween(bool tweenIn)
	{
		// Any running tween is stopped first, so the new one starts from the modifier's current
		// value instead of competing with an older tween.
		iTween.StopByName(FastForwardTweenInName);
		iTween.StopByName(FastForwardTweenOutName);

		Hashtable iTweenData = new Hashtable();
		iTweenData.Add("name", FastForwardTweenInName);
		iTweenData.Add("from", Managers.physLibManager.timeStepModifier);
		iTweenData.Add("to", (tweenIn ? Managers.physLibManager.fastForwardTimeStepModifier : 1.0f));
		iTweenData.Add("time", Managers.physLibManager.fastForwardTweenTime);
		iTweenData.Add("onupdate", "OnFastForwardTweenUpdate");
		iTweenData.Add("onupdatetarget", gameObject);
		iTweenData.Add("oncomplete", tweenIn ? "OnFastForwardTweenInComplete" : "OnFastForwardTweenOutComplete");
		iTweenData.Add("oncompletetarget", gameObject);
		iTween.ValueTo(gameObject, iTweenData);
	}

	private void OnFastForwardTweenInComplete()
	{
		Managers.physLibManager.ApplyTimeStepModifier(Managers.physLibManager.fastForwardTimeStepModifier);
	}

	private void OnFastForwardTweenOutComplete()
	{
		// Only after easing back to 1 does physics return to its default time step.
		Managers.physLibManager.UseDefaultTimeStep();
	}

	private void OnFastForwardTweenUpdate(float newValue)
	{
		Managers.physLibManager.ApplyTimeStepModifier(newValue);
	}
}
