/*
 * Runs the pause menu shown during a level. A caller passes resume, replay and quit actions to
 * Activate. Whichever of those three buttons is pressed first runs its action, then CloseDialog
 * removes the login handler and destroys the dialog. The music button is enabled only while no
 * other audio source is playing; this is set in Start and kept current through the audio monitor's
 * event. Every frame the music and sound preferences are read again to switch the on/off icons,
 * and all sound effects are stopped while sound is off.
 */
using UnityEngine;

public class GUIInLevelPauseMenuDialog : MonoBehaviour
{
	// Buttons
	public UIButton musicBtn;
	public UILabel headerText;
	public GameObject facebookButton;
	public GameObject musicOnIcon;
	public GameObject musicOffIcon;
	public GameObject soundFXOnIcon;
	public GameObject soundFXOffIcon;
		
	// Callbacks
	private System.Action _resumeCallback;
	private System.Action _replayCallback;
	private System.Action _quitCallback;

	// Status
	private bool _hasResult;

	// Unity events.

	private void Start()
	{
		// Facebook
		if (SharedManagers.facebookManager.IsFBLoggedIn())
		{
			facebookButton.SetActive(false);
		}

        SharedManagers.facebookManager.OnLoginChanged += OnFBLoginChanged;
        SharedManagers.audioSourceMonitor.OnOtherSourcePlaybackChanged += OnOtherSourcePlaybackChanged;

        bool otherSourcePlaying = SharedManagers.audioSourceMonitor.IsOtherAudioPlaying();
        // Leaves the button enabled exactly when no other source is playing, so isEnabled ends up
        // equal to !otherSourcePlaying; the outer comparison skips the write when the state
        // already matches.
        if (!otherSourcePlaying != musicBtn.isEnabled)
        {
            if(otherSourcePlaying)
            {
                musicBtn.isEnabled = false;
            }
            else
            {
                musicBtn.isEnabled = true;
            }
        }
	}

    private void OnDestroy()
    {
        // Only the audio handler is removed here; the OnLoginChanged handler added in Start is
        // removed in CloseDialog.
        SharedManagers.audioSourceMonitor.OnOtherSourcePlaybackChanged -= OnOtherSourcePlaybackChanged;
    }

    private void OnOtherSourcePlaybackChanged(bool othersPlaying)
    {
        // Same rule as in Start: othersPlaying true disables the button, false enables it, and
        // nothing is written when it already matches.
        if(!othersPlaying != musicBtn.isEnabled)
        {
            if(othersPlaying)
            {
                musicBtn.isEnabled = false;
            }
            else
            {
                musicBtn.isEnabled = true;
            }
        }
    }
    #region Public

    /// <summary>
    /// Any of the three actions may be null; the matching button then skips the call but still
    /// closes the dialog.
    /// </summary>
    public void Activate(System.Action resumeCallback, System.Action replayCallback, System.Action quitCallback)
	{
		// Setup callbacks.
		_resumeCallback = resumeCallback;
		_replayCallback = replayCallback;
		_quitCallback = quitCallback;

		// Update Music and SoundFX
		updateMusic();
		updateSoundFX();

	}

	public void OnHomeButtonRelease()
	{
		// Check to make sure an action has not already occurred.
		if (_hasResult)
		{
			return;
		}
		// The flag is set before the action runs, so a second press of any result button returns
		// early, even one that arrives while the action is still running.
		_hasResult = true;

		// Call the quit callback.
		if (_quitCallback != null)
		{
			_quitCallback();
		}

		// Close the dialog.
		CloseDialog();
	}

	public void OnReplayButtonRelease()
	{
		// Check to make sure an action has not already occurred.
		if (_hasResult)
		{
			return;
		}
		_hasResult = true;

		// Call the restart callback.
		if (_replayCallback != null)
		{
			_replayCallback();
		}

		// Close the dialog.
		CloseDialog();
	}

	public void OnResumeButtonRelease()
	{
		// Check to make sure an action has not already occurred.
		if (_hasResult)
		{
			return;
		}
		_hasResult = true;

		// Call the resume callback.
		if (_resumeCallback != null)
		{
			_resumeCallback();
		}

		// Close the dialog.
		CloseDialog();
	}

	public void OnToggleMusicButtonRelease()
	{
	}

	private void updateMusic()
	{

		bool musicIsOn = Preferences.GetPreference("Enable music");
		musicOnIcon.SetActive(musicIsOn);
		musicOffIcon.SetActive(!musicIsOn);
	}

	public void OnToggleSoundFXButtonRelease()
	{
	}

	private void updateSoundFX()
	{
		bool soundFXIsOn = Preferences.GetPreference("Enable sound");
		soundFXOnIcon.SetActive(soundFXIsOn);
		soundFXOffIcon.SetActive(!soundFXIsOn);
		// Update calls this every frame, so StopAllSoundFX is called again on each frame for as
		// long as sound stays off.
		if (!soundFXIsOn)
		{
			Managers.soundManager.StopAllSoundFX();
		}
	}

	public void OnFBLoginChanged(bool loggedIn)
	{
		if (loggedIn)
		{
			facebookButton.SetActive(false);
		}
		else
		{
			facebookButton.SetActive(true);
		}
	}

	public void OnFacebookButtonRelease()
	{
		SharedManagers.facebookManager.FBLogin("IN_SESSION");
	}

	public void OnHelpButtonRelease()
	{
		string facebookID = string.Empty;
		// A logged-in player's FB ID is used, otherwise the player ID, and whichever one is chosen
		// goes into the localized help URL.
		if (FB.IsLoggedIn)
		{
			facebookID = PersistedDataManager.instance.GetFBID();
		}
		else
		{
			facebookID = PersistedDataManager.instance.GetPlayerID();
		}

		string url = GUIMetaMapPauseMenuDialog.GetLocalizedHelpURL(facebookID);
		Application.OpenURL(url);
	}

	#endregion

	#region Private

	private void CloseDialog()
	{		
		// This undoes the OnLoginChanged subscription made in Start before the object is
		// destroyed.
		SharedManagers.facebookManager.OnLoginChanged -= OnFBLoginChanged;
		
		Object.Destroy(gameObject);
	}

	// Update is called once per frame
	private void Update()
	{
		// Reading both preferences again each frame keeps the icons in step with changes made
		// outside this dialog.
		updateMusic();
		updateSoundFX();
	}

	#endregion
}
