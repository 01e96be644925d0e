/*
 * Moves master powers to the next master each time the TapGesture on this object is recognized,
 * and ignores every other gesture state.
 */
using UnityEngine;
using TouchScript.Gestures;
using TouchScript.Events;

public class SwitchMaster : MonoBehaviour {

	void Start () {
		TapGesture gesture = GetComponent<TapGesture>();
		gesture.StateChanged += OnTapGesture;
	}

	private void OnTapGesture(object sender, GestureStateChangeEventArgs args)
	{
		if (args.State == Gesture.GestureState.Recognized)
		{
			Managers.masterPowersManager.SwitchToNextMaster();
		}
	}
}
