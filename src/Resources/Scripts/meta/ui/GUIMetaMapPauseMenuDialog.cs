/*
 * Runs the settings and pause dialog on the map. Activate blocks map input and sets the music and
 * sound icons from preferences. Start fills in the Facebook button label, player ID and version,
 * and subscribes to login and other-audio changes, which keep the Facebook label, player ID and
 * music button current. Link buttons open localized pages, and OnResumeRelease unblocks input and
 * destroys the dialog. The login subscription is dropped in OnResumeRelease, and the audio
 * subscription in OnDestroy.
 */
using UnityEngine;

public class GUIMetaMapPauseMenuDialog : MonoBehaviour
{
	public UILabel headerText;
	
	public UIButton musicBtn;
	public GameObject musicOnIcon;
	public GameObject musicOffIcon;
	public GameObject soundFXOnIcon;
	public GameObject soundFXOffIcon;
	
	public UILabel termsOfServiceText;
	public UILabel privacyPolicyText;
	public UILabel EndUserLicenseAgreementText;
	public UILabel facebookButtonText;
	public UILabel userIdText;
	public UILabel appVersionText;

	public GameObject fbLogOutDialogPrefab;
	public GameObject notificationsDialogPrefab;
	public GameObject usageSharingDialogPrefab;

	public const string HelpURL = "http://support.example/mobile-faq/peggle-mobile";
	public const string NonEnglishHelpURL = "http://support.example/{0}/mobile-faq/peggle-mobile";
	public const string TermsOfServiceURL = "http://terms.example/legalapp/WEBTERMS/US/{0}/PC/";
	public const string PrivacyPolicyURL = "http://terms.example/legalapp/WEBPRIVACY/US/{0}/PC/";
	public const string EndUserLicenseAgreementURL = "http://terms.example/legalapp/mobileeula/US/{0}/GM/";

	private const string ConnectText = "FacebookConnectButton";
	private const string DisconnectText = "FacebookDisconnectButton";
	
	private string _localizedConnextText;
	private string _localizedDisconnectText;

	private string _playerID;
	
	public void Start()
	{
		_localizedConnextText = SharedManagers.localizationManager.GetLocalizedString(ConnectText);
		_localizedDisconnectText = SharedManagers.localizationManager.GetLocalizedString(DisconnectText);

		if (SharedManagers.facebookManager.IsFBLoggedIn())
		{
			facebookButtonText.text = _localizedDisconnectText;
		}
		else
		{
			facebookButtonText.text = _localizedConnextText;
		}
		
		SharedManagers.facebookManager.OnLoginChanged += OnFBLoginChanged;
		
		UpdatePlayerID();
		
		appVersionText.text = SharedManagers.localizationManager.GetLocalizedString("VersionTextID") + " " + Platform.GetPlatform().GetFullBundleVersion();

		SharedManagers.audioSourceMonitor.OnOtherSourcePlaybackChanged += OnAudioSourceChanged;

		// Does music toggle
		bool otherSourcesPlaying = SharedManagers.audioSourceMonitor.IsOtherAudioPlaying();
		// The music button is disabled whenever another audio source is playing and enabled
		// otherwise; it is written only when its state differs.
		if ((!otherSourcesPlaying) != musicBtn.isEnabled)
		{
			if (otherSourcesPlaying)
			{
				musicBtn.isEnabled = false;
			}
			else
			{
				musicBtn.isEnabled = true;
			}
		}
	}

	void OnAudioSourceChanged (bool othersPlaying)
	{
		if ((!othersPlaying) != musicBtn.isEnabled)
		{
			if (othersPlaying)
			{
				musicBtn.isEnabled = false;
			}
			else
			{
				musicBtn.isEnabled = true;
			}
		}
	}

	public void OnDestroy()
	{
		SharedManagers.audioSourceMonitor.OnOtherSourcePlaybackChanged -= OnAudioSourceChanged;
	}
	
	/// <summary>
	/// Shows the Facebook ID when logged in and it is non-empty, otherwise the stored player ID.
	/// The chosen value is kept for the help link's pcpid.
	/// </summary>
	private void UpdatePlayerID()
	{
		_playerID = null;
		
		if (FB.IsLoggedIn)
		{
			_playerID = PersistedDataManager.instance.GetFBID();
		}
		
		if (string.IsNullOrEmpty(_playerID))
		{
			_playerID = PersistedDataManager.instance.GetPlayerID();
		}
		
		userIdText.text = SharedManagers.localizationManager.GetLocalizedString("PlayerIDTextID") + " " + _playerID;
	}
	
    public void OnFBLoginChanged(bool loggedIn)
	{
		if (loggedIn)
		{
			facebookButtonText.text = _localizedDisconnectText;
		}
		else
		{
			facebookButtonText.text = _localizedConnextText;
		}
		
		UpdatePlayerID();
	}
	
	/// <summary>
	/// Input stays blocked until OnResumeRelease clears it.
	/// </summary>
	public void Activate()
	{
		pauseMetaMap();

		syncMusicButtonStateToPreference();
		syncSoundButtonStateToPreference();
	}
	
	public void OnToggleMusicRelease()
	{
		// Re-reads the preference after 0.01 seconds rather than at once, so the icons show the
		// value as it stands once this click has been handled.
		this.InvokeAsync(0.01f, syncMusicButtonStateToPreference);

        MetricsManager.SendPELBERIXCustomEvents("2646", 
                                 "SETTINGS",
                                 "MUSIC_TOGGLE",
                                 "",
                                 "",
                                 "",
                                 "",
                                 false); 
	}
	
	private void syncMusicButtonStateToPreference()
	{
		bool myPref = Preferences.GetPreference("Enable music");

		musicOnIcon.SetActive(myPref);
		musicOffIcon.SetActive(!myPref);
	}
	
	public void OnToggleSoundFXRelease()
	{
		this.InvokeAsync(0.01f, syncSoundButtonStateToPreference);

        MetricsManager.SendPELBERIXCustomEvents("2646", 
                                 "SETTINGS",
                                 "SFX_TOGGLE",
                                 "",
                                 "",
                                 "",
                                 "",
                                 false); 
	}
	
	private void syncSoundButtonStateToPreference()
	{
		bool myPref = Preferences.GetPreference("Enable sound");
		
		soundFXOnIcon.SetActive(myPref);
		soundFXOffIcon.SetActive(!myPref);
	}
	
	/// <summary>
	/// Non-English languages get a locale-formatted base. The ID is appended as a query, so pcpid
	/// "123" adds "?pcpid=123", and a null pcpid adds nothing after "?pcpid=".
	/// </summary>
	public static string GetLocalizedHelpURL(string pcpid)
	{
		string pcpidField = "?pcpid=";
		string url = HelpURL;

		if (Platform.GetCurrentLanguage() != "English")
		{
			url = SharedManagers.localizationManager.FormatHelpLinkForLocale(NonEnglishHelpURL);
		}
		
		string result = url + pcpidField + pcpid;
		
		return result;
	}
	
	public void OnHelpButtonRelease()
	{
		string url = GetLocalizedHelpURL(_playerID);
		
		Application.OpenURL(url);

        MetricsManager.SendPELBERIXCustomEvents("2646", 
                                 "SETTINGS",
                                 "HELP",
                                 "",
                                 "",
                                 "",
                                 "",
                                 false);		
	}
	
	public void OnTermsOfServiceRelease()
	{
		Application.OpenURL(SharedManagers.localizationManager.FormatTOSLinkForLocale(TermsOfServiceURL));

        MetricsManager.SendPELBERIXCustomEvents("2646", 
                                 "SETTINGS",
                                 "TOS",
                                 "",
                                 "",
                                 "",
                                 "",
                                 false);
	}
	
	public void OnPrivacyPolicyRelease()
	{
		Application.OpenURL(SharedManagers.localizationManager.FormatTOSLinkForLocale(PrivacyPolicyURL));

        MetricsManager.SendPELBERIXCustomEvents("2646", 
                                 "SETTINGS",
                                 "PRIVACY_POLICY",
                                 "",
                                 "",
                                 "",
                                 "",
                                 false);		
	}

	public void OnEULARelease()
	{
		Application.OpenURL(SharedManagers.localizationManager.FormatTOSLinkForLocale(EndUserLicenseAgreementURL));

        MetricsManager.SendPELBERIXCustomEvents("2646", 
                                 "SETTINGS",
                                 "EULA",
                                 "",
                                 "",
                                 "",
                                 "",
                                 false);
	}
	
	private void pauseMetaMap()
	{
		MetaMapManager.instance.uiController.BlockInput(true);
	}
	
	/// <summary>
	/// Unsubscribes from login changes here before destroying. The audio monitor is unhooked in
	/// OnDestroy.
	/// </summary>
	public void OnResumeRelease()
	{
		MetaMapManager.instance.uiController.BlockInput(false);
		SharedManagers.facebookManager.OnLoginChanged -= OnFBLoginChanged;
		
		MetricsManager.SendPELBERIXCustomEvents("2646", 
                                 "SETTINGS",
                                 "RESUME",
                                 "",
                                 "",
                                 "",
                                 "",
                                 false);
		
		Destroy(gameObject);
	}
	
	public void OnFBButtonRelease()
    {		
 		FacebookManager fb = SharedManagers.facebookManager;
		
		if (fb.IsFBLoggedIn())
		{
			// The logout dialog and its metric happen only when a prefab is assigned; otherwise
			// the press does nothing while logged in.
			if (this.fbLogOutDialogPrefab != null)
			{
				Instantiate(this.fbLogOutDialogPrefab);

                MetricsManager.SendPELBERIXCustomEvents("2646", 
                                         "SETTINGS",
                                         "FB_LOGOUT",
                                         "",
                                         "",
                                         "",
                                         "",
                                         false);
			}
		}
		else
		{
			fb.FBLogin("MAP");
		}
	}

	public void OnUsageSharingButtonRelease()
	{
		Instantiate(usageSharingDialogPrefab);
	}

	public void OnNotificationsButtonRelease()
	{
		Instantiate(notificationsDialogPrefab);
	}
}
