/*
 * Posts a sound event through the shared sound manager at Start, tied to this object only when
 * IsPositional is set; FollowPosition then updates that object's position RTPC every frame.
 */
using System;
using UnityEngine;

[AddComponentMenu("Wwise/Audio_SoundOnStart")]
public class Audio_SoundOnStart : MonoBehaviour
{
	public string SoundEventName = String.Empty;
	public bool IsPositional;
	public bool FollowPosition;

	private GameObject thisObject;
	private SoundManager soundManager;

	void Start()
	{
		thisObject = IsPositional ? this.gameObject : null;
		Managers.soundManager.GenericSoundEvent(SoundEventName, thisObject);
	}
	
	void Update()
	{
		if (FollowPosition)
		{
			Managers.soundManager.UpdateObjectPositionRTPC(thisObject);
		}
	}
}
