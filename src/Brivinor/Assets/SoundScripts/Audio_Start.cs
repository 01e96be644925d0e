/*
 * Posts the named Wwise event on this object once, delaySound seconds after Start, from a
 * coroutine that ends after that single post.
 */
using System;
using System.Collections;
using UnityEngine;

[AddComponentMenu("Wwise/Audio_Start")]
public class Audio_Start : MonoBehaviour
{
	//SoundEvent To run
	public string SoundEventName = String.Empty;
	public float delaySound = 1;

	void Start()
	{
		StartCoroutine(DelayedSoundOffset());
	}

	IEnumerator DelayedSoundOffset()
	{
		yield return new WaitForSeconds(delaySound);
		AkSoundEngine.PostEvent(this.SoundEventName, this.gameObject);
	}
}
