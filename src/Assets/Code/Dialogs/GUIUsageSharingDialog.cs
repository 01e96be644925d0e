/*
 * Asks the player to toggle usage sharing through NimbleBridge_Tracking. Start shows the title and
 * message for the opposite of the current state, which matches the Yes button flipping the setting
 * and then closing. Close only destroys the dialog.
 */
using UnityEngine;

public class GUIUsageSharingDialog : MonoBehaviour
{
    private const string SharingEnabledTitleID = "UsageSharingTitleEnabled";
    private const string SharingDisabledTitleID = "UsageSharingTitleDisabled";
    private const string SharingEnabledMessageID = "UsageSharingBodyEnabled";
    private const string SharingDisabledMessageID = "UsageSharingBodyDisabled";

    public UILabel title;
    public UILabel message;
    public UILabel yesButton;
    public UILabel noButton;

    void Start()
    {
        bool isSharingEnabled = NimbleBridge_Tracking.GetComponent().IsEnabled();
        title.text = SharedManagers.localizationManager.GetLocalizedString(isSharingEnabled ? 
                                                                           SharingDisabledTitleID : 
                                                                           SharingEnabledTitleID);
        message.text = SharedManagers.localizationManager.GetLocalizedString(isSharingEnabled ?
                                                                           SharingDisabledMessageID :
                                                                           SharingEnabledMessageID);
    }

	void Awake()
    {
	}
	
	void Update () 
	{

	}

    public void OnCloseRelease()
    {
        Destroy(this.gameObject);
    }

    public void OnYesButtonRelease()
    {
        // flip the sharing
        bool isSharingEnabled = NimbleBridge_Tracking.GetComponent().IsEnabled();
        NimbleBridge_Tracking.GetComponent().SetEnabled(!isSharingEnabled);
        OnCloseRelease();
    }
}
