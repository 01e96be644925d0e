/*
 * Confirms a Facebook logout from the settings screen. Disconnect logs the player out and turns
 * this same dialog into a reconnect prompt by changing its texts, so a second press takes the
 * logged-out branch, starts a login and closes the dialog. Close only destroys the dialog, sending
 * a cancel metric if the player is still logged in.
 */
using UnityEngine;

public class GUIFacbookWarningDialog : MonoBehaviour
{
	// Use this for initialization
	void Start()
	{
	}
	
	// Update is called once per frame
	void Update()
	{

	}
	
	public void OnCloseRelease()
	{
		FacebookManager fbMgr = SharedManagers.facebookManager;
		if(fbMgr.IsFBLoggedIn())
		{
			MetricsManager.SendPELBERIXCustomEvents("2646", "SETTINGS", "FB_LOGOUT", "CONTINUE", "CANCEL");
		}
		
		GameObject.Destroy(gameObject);
	}
	
	public void OnDisconnectRelease()
	{
		FacebookManager fbMgr = SharedManagers.facebookManager;
		if(fbMgr.IsFBLoggedIn())
		{
			LocalizationManager localizationManager = SharedManagers.localizationManager;
			fbMgr.FBLogout();
			title.text = string.Empty;
			content.text = localizationManager.GetLocalizedString("FBConnectReconnectTitleID");
			buttonText.text = localizationManager.GetLocalizedString("FBConnectReconnectButtonID");
			MetricsManager.SendPELBERIXCustomEvents("2646", "SETTINGS", "FB_LOGOUT", "CONTINUE", "DISCONNECT", "+1_Life");
		}
		else
		{
			fbMgr.FBLogin("WARNING_DIALOG_RECONNECT");
			GameObject.Destroy(gameObject);
		}
	}
	
	public UILabel title;
	public UILabel content;
	public UILabel buttonText;
}
