/*
 * Drives float animations through iTween's ValueTo on a game object that must be set first,
 * passing every intermediate value to a single update callback. Punch runs two phases under one
 * name: a tween up to the punched value, whose completion starts OnFullValue to tween back to the
 * initial value. Tween runs a single phase with no return. Each call takes a fresh name from a
 * per-instance counter, and Cancel stops by the most recent name, so only this helper's latest
 * tween can be cancelled.
 */
using System.Collections;
using System.Runtime.InteropServices;
using System;


public class TweenHelper 
{
	private float _fadeTime;
	private float _initialValue;
	private float _punchedValue;
	private iTween.EaseType _easeOutType;
	private Action<float> _onUpdateCallback;

	private string _tweenHandle;
	private int _counter;

	private UnityEngine.GameObject _gameObject;

	public TweenHelper()
	{
	}

	public void SetUpdateCallback(Action<float> cb)
	{
		_onUpdateCallback = cb;
	}

	public void SetGameObject(UnityEngine.GameObject obj)
	{
		_gameObject = obj;
	}

	public void Punch(float initialValue, float punchedValue, [Optional, DefaultParameterValue(0.2f)]float durationIn,
		[Optional, DefaultParameterValue(1.0f)]float durationOut,
		[Optional, DefaultParameterValue(iTween.EaseType.easeInOutSine)]iTween.EaseType easeIn,
		[Optional, DefaultParameterValue(iTween.EaseType.easeOutExpo)]iTween.EaseType easeOut)
	{
		_fadeTime = durationOut;

		Hashtable ht_1 = new Hashtable();
		// A new name per call, e.g. tween-0 then tween-1, keeps a new tween from sharing a name
		// with an older one.
		_tweenHandle = GenerateTweenHandle();
		ht_1.Add("name", _tweenHandle);
		ht_1.Add("from", initialValue);
		ht_1.Add("to", punchedValue);
		ht_1.Add("time", durationIn);
		ht_1.Add("easetype", easeIn);
		ht_1.Add("onUpdate", new Action<object>( (value) => OnUpdate((float)value) ));
		ht_1.Add("oncomplete", new Action<object>((value) => OnFullValue()));

		iTween.ValueTo(_gameObject, ht_1);

		// Stored after ValueTo starts; OnFullValue reads them for the return phase and Cancel
		// reads the initial value to revert.
		_initialValue = initialValue;
		_punchedValue = punchedValue;
		_easeOutType = easeOut;
	}

	public void Tween(float initialValue, float finalValue, [Optional, DefaultParameterValue(0.2f)]float durationIn,
		[Optional, DefaultParameterValue(iTween.EaseType.easeInOutSine)]iTween.EaseType easeIn)
	{
		Hashtable ht_1 = new Hashtable();
		_tweenHandle = GenerateTweenHandle();
		ht_1.Add("name", _tweenHandle);
		ht_1.Add("from", initialValue);
		ht_1.Add("to", finalValue);
		ht_1.Add("time", durationIn);
		ht_1.Add("easetype", easeIn);
		ht_1.Add("onUpdate", new Action<object>((value) => OnUpdate((float)value)));
		
		iTween.ValueTo(_gameObject, ht_1);

		// The final value goes into the punched slot; with no oncomplete entry here, no return
		// phase follows.
		_initialValue = initialValue;
		_punchedValue = finalValue;
	}

	public void Cancel(bool revertToInitialValue = true)
	{
		iTween.StopByName(_gameObject, _tweenHandle);

		// Pushing the initial value straight to the callback makes the animated property snap back
		// instead of staying mid-tween.
		if (revertToInitialValue)
		{
			OnUpdate(_initialValue);
		}
	}

	private string GenerateTweenHandle()
	{
		return "tween-" + _counter++;
	}

	/// <summary>
	/// Reuses the current name, so Cancel also stops this return phase; its duration and ease come
	/// from the last Punch call.
	/// </summary>
	protected void OnFullValue()
	{
		float factor = _fadeTime;

		Hashtable ht_1 = new Hashtable();
		ht_1.Add("name", _tweenHandle);
		ht_1.Add("from", _punchedValue);
		ht_1.Add("to", _initialValue);
		ht_1.Add("time", factor);
		ht_1.Add("easetype", _easeOutType);
		ht_1.Add("onupdate", new Action<object>((value) => OnUpdate((float)value)));
		
		iTween.ValueTo(_gameObject, ht_1);
	}

	protected void OnUpdate(float value)
	{
		_onUpdateCallback(value);
	}
}
