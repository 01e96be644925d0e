using System;
using UnityEngine;

[AddComponentMenu("Wwise/Audio_SetState")]
//Change the State on an Object
public class Audio_SetState : MonoBehaviour
{
	public string stateGroup;
	public string stateValue;
	
	//Run at Scene Start post load
	void Start()
	{
		// Wwise states are global, so no game object is passed here, unlike in Audio_SetSwitch.
		AkSoundEngine.SetState(stateGroup, stateValue);
	}
}
