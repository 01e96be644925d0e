/*
 * Prompts the player to connect to Facebook and closes itself once a login succeeds. The close
 * button is disabled while a login is in progress and is re-enabled by either the login-changed or
 * the login-failed event, which Start subscribes and OnDestroy removes. Callers may set
 * telemetryLocation and the content lines after instantiating it.
 */
using System;
using UnityEngine;

public class GUIFacebookLoginDialog:MonoBehaviour
{
	private const string ABTestVariableIncentivisedLogin = "fb_incentivised_login";

	public UILabel dialogTitle = null;
	public UILabel[] contentLines = null;
	public UILabel buttonText = null;
	public UIButton fbButton = null;
	public UIButton closeButton = null;
	/// <summary>
	/// Because this field is not serialized, it starts as "MAP" unless code sets it after
	/// instantiation.
	/// </summary>
	[NonSerialized]
	public string telemetryLocation = "MAP";

	// Use this for initialization
	void Start()
	{
		SetDialogTitle("FBLoginTitleID");
		SharedManagers.facebookManager.OnLoginChanged += OnFBLoginChanged;
		SharedManagers.facebookManager.OnLoginFailed += OnFBLoginFailed;
	}

	void OnDestroy()
	{
		SharedManagers.facebookManager.OnLoginChanged -= OnFBLoginChanged;
		SharedManagers.facebookManager.OnLoginFailed -= OnFBLoginFailed;
	}

	/// <summary>
	/// In play mode this copies the default incentivised-login flag to the Facebook manager. When
	/// the flag is off, it blanks the first content line, so contentLines needs at least one entry.
	/// </summary>
	void Awake()
	{
		if (Application.isPlaying)
		{
			bool enabled = SharedManagers.GetSelf().defaultIncentivisedLoginEnabled;
			FacebookManager.GetInstance( ).incentivisedLoginEnabled = enabled;

			if ( !enabled )
			{
				contentLines[0].text = string.Empty;
			}
		}
	}

	// Update is called once per frame
	void Update()
	{
	}

	/// <summary>
	/// Indexes outside contentLines are ignored.
	/// </summary>
	public void SetDialogContent( string content, int index )
	{
		if ( index < 0 || index >= contentLines.Length )
		{
			return;
		}

		contentLines[index].text = content;
	}

	public void SetDialogTitle( string contentID )
	{
		dialogTitle.text = SharedManagers.localizationManager.GetLocalizedString( contentID );
	}

	public void SetFacebookButtonText( string text )
	{
		buttonText.text = text;
	}

	/// <summary>
	/// Connect metrics are sent on every press, even when already logged in; in that case nothing
	/// else happens.
	/// </summary>
	public void OnFacebookButtonRelease()
	{
		FacebookManager fbMgr = SharedManagers.facebookManager;

		//Send Metrics
		MetricsManager.SendPELBERIXCustomEvents("2645", telemetryLocation, "CONNECT");
		
		MetricsManager.telemetry_rloc = telemetryLocation;
		MetricsManager.telemetry_revt = "FBCONNECT";
		MetricsManager.telemetry_rsvt = "CONNECT";
		MetricsManager.telemetry_rslt = "COMPLETE";
		MetricsManager.telemetry_fbcr = "+1 Life";
		MetricsManager.telemetry_rtyp = string.Empty;
		MetricsManager.telemetry_rqid = string.Empty;
		MetricsManager.telemetry_rqrid = string.Empty;
		MetricsManager.SendCopernicusSocialData();
		
		if (!fbMgr.IsFBLoggedIn())
		{
			SetDialogTitle("FBConnectMessageTitleID");
			closeButton.isEnabled = false;
			fbMgr.FBLogin( telemetryLocation );
		}
	}

	public void OnCloseButtonRelease()
	{
		// OnDestroy removes this handler again; in C#, removing a handler that is not subscribed
		// leaves the event unchanged.
		SharedManagers.facebookManager.OnLoginChanged -= OnFBLoginChanged;
		//Send Metrics
		MetricsManager.SendPELBERIXCustomEvents("2645", telemetryLocation, "CANCEL");
		
		MetricsManager.telemetry_rloc = telemetryLocation;
		MetricsManager.telemetry_revt = "FBCONNECT";
		MetricsManager.telemetry_rsvt = "CANCEL";
		MetricsManager.telemetry_rslt = "CANCEL";
		MetricsManager.telemetry_fbcr = "+1 Life";
		MetricsManager.telemetry_rtyp = string.Empty;
		MetricsManager.telemetry_rqid = string.Empty;
		MetricsManager.telemetry_rqrid = string.Empty;
		MetricsManager.SendCopernicusSocialData();

	
		GameObject.Destroy(gameObject);
	}
	/// <summary>
	/// A failed login is treated as logged out, so the title returns to the login prompt.
	/// </summary>
	private void OnFBLoginFailed()
	{
		OnFBLoginChanged( false );
		closeButton.isEnabled = true;
	}
	public void OnFBLoginChanged( bool loggedIn )
	{
		closeButton.isEnabled = true;
		if ( loggedIn )
		{
			GameObject.Destroy( gameObject );
		}
		else
		{
			SetDialogTitle("FBLoginTitleID");
		}
	}
}
