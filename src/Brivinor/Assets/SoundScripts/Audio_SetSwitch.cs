using System;
using UnityEngine;

[AddComponentMenu("Wwise/Audio_SetSwitch")]
//Change the State on an Object
public class Audio_SetSwitch : MonoBehaviour
{
	public string switchGroup;
	public string switchValue;

	//Run at Level Start post load
	void Start()
	{
		// Switches apply per game object, so only events posted on this object use this value.
		AkSoundEngine.SetSwitch(switchGroup, switchValue, this.gameObject);
		Debug.Log("Set Switch Started: " + switchGroup + ": " + switchValue);
	}
}
