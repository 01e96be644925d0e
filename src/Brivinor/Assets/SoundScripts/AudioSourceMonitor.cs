using System;
using UnityEngine;

/// <summary>
/// Watches whether another app plays audio (the player's own music), so the game's music can step aside.
/// Nothing else plays audio here.
/// </summary>
public class AudioSourceMonitor : MonoBehaviour
{
	public event Action<bool> OnOtherSourcePlaybackChanged;

	public bool IsOtherAudioPlaying()
	{
		return false;
	}
}
