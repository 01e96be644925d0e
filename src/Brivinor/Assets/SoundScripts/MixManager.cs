/*
 * Keeps the Wwise mix in line with user preferences and with audio playing outside the game. Start
 * applies the sound and music preferences as volume RTPCs of 0 or 100 and subscribes to the audio
 * source monitor. From then on, the engine is suspended while outside audio plays or the app is
 * paused, and woken otherwise. The toggle methods flip a preference and push the matching volume.
 */
using System;
using UnityEngine;

public class MixManager : MonoBehaviour
{
	public const string StaticInstanceTag = "SoundEngine";
	
	private bool isUserMusicPlaying;
	
	//Main Static Access
	private static MixManager _instance = null;
	/// <summary>
	/// Looks up the tagged object only while the cache is null; an object tagged SoundEngine must
	/// exist on the first call, or GetComponent is called on null.
	/// </summary>
	public static MixManager GetInstance()
	{
		if(_instance == null)
		{
			GameObject obj = GameObject.FindGameObjectWithTag(StaticInstanceTag);
			_instance = obj.GetComponent<MixManager>();
		}
		
		return _instance;
	}
	
	//MixManager Properties
	private float SFXVoume = 100;
	private float MusicVolume = 100;

	void Start () 
	{
		SyncMixToPreferences();
		
		SharedManagers.audioSourceMonitor.OnOtherSourcePlaybackChanged += OnOtherSourcePlaybackChanged;
		CheckUserMusic(false);
	}
	
	void OnDestroy()
	{
		SharedManagers.audioSourceMonitor.OnOtherSourcePlaybackChanged -= OnOtherSourcePlaybackChanged;
	}

	void OnApplicationPause ( bool paused )
	{
		CheckUserMusic(paused);
		
		if ( paused )
		{		
			AkSoundEngine.PostEvent("Pause_All_Global", this.gameObject);
			AkSoundEngine.Suspend();
		}
		else
		{
			// After a pause, the engine is woken only if CheckUserMusic found no outside audio, so
			// resuming keeps the suspend it just applied.
			if (!isUserMusicPlaying)
				AkSoundEngine.WakeupFromSuspend();
			AkSoundEngine.PostEvent("Resume_All_Global", this.gameObject);
		}
	}
	
	//This should be the way we update music playback in Wwise
	private void OnOtherSourcePlaybackChanged(bool isPlaying)
	{
		isUserMusicPlaying = isPlaying;
        PDebug.Log("Other Audio is playing: " + isUserMusicPlaying);
		if (isUserMusicPlaying)
		{
			AkSoundEngine.Suspend();
		}
		else
		{
			AkSoundEngine.WakeupFromSuspend();
		}
	}

	//The fallback method, applying once on applicationPause
	private void CheckUserMusic( bool paused )
	{
		isUserMusicPlaying = SharedManagers.audioSourceMonitor.IsOtherAudioPlaying ();
        PDebug.Log("Other Audio is playing: " + isUserMusicPlaying);
		//If we pause, or user music is playing, suspend wwise
		if (isUserMusicPlaying || paused)
		{
			AkSoundEngine.Suspend();
		}
		else
		{
			AkSoundEngine.WakeupFromSuspend();
		}
	}
	
	public void SyncMixToPreferences()
	{
		bool soundsEnabled = Preferences.GetPreference("Enable sound");
		bool musicEnabled = Preferences.GetPreference("Enable music");
		
		// Each preference maps to full volume (100) or silence (0); no value in between is used.
		SetSFXVolume(soundsEnabled == true ? 100.0f:0.0f);
		SetMusicVolume(musicEnabled == true ? 100.0f:0.0f);
	}
	
	public void SetSFXVolume( float val )
	{
		AkSoundEngine.SetRTPCValue("Options_SFX_Volume", val, null);
		SFXVoume = val;
	}
	
	public void SetMusicVolume( float val )
	{
		AkSoundEngine.SetRTPCValue("Options_Music_Volume", val, null);
		MusicVolume = val;
	}
	
	//Main Class Version of the MixManager
	public void ToggleSFXMute()
	{
		// The stored preference, not the cached volume field, decides which way the toggle goes.
		if( Preferences.GetPreference("Enable sound") == false )
		{
			SFXVoume = 100.0f;
			Preferences.SetPreference("Enable sound", true);
			//Unmute
		}
		else
		{
	        SFXVoume = 0.0f;
			Preferences.SetPreference("Enable sound", false);
		}
		
		SetSFXVolume( SFXVoume );
	}
	
	public void ToggleMusicMute()
	{
		if( Preferences.GetPreference("Enable music") == false )
		{
			MusicVolume = 100.0f;
			Preferences.SetPreference("Enable music", true);
			//Unmute
		}
		else
		{
	        MusicVolume = 0.0f;
			Preferences.SetPreference("Enable music", false);
		}
		
		SetMusicVolume( MusicVolume );
	}
}
