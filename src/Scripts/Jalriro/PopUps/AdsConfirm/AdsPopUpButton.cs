/*
 * Popup button that offers a rewarded video for a chosen reward type. While it exists, Start
 * enables video playback on the ads mediator's Ultra object, if there is one, and clears
 * safeToRestart; OnDestroy undoes both. A click checks input and network, asks the mediator to
 * show a reward video and sends a metrics event; when no video can be shown, NoMoreOffers raises a
 * native alert that is handed this object and the method name Hide. Show picks the icon and the
 * localized label for the reward.
 */
using UnityEngine;

public class AdsPopUpButton : MonoBehaviour 
{
	public UIButton button;

	public const int EXTRA_BALLS_POL_NUM = 1;
	public const int TIME_BOMB_POL_TURNS = 2;

	public GameObject livesIcon;
	public GameObject extraBallsIcon;
	public GameObject extraGreenPegsIcon;
	public GameObject superGuideIcon;
	public GameObject ringOfFireIcon;
	public GameObject timeBombExtenderIcon;
	public UILabel label;
	public Vector3 screenPosition = new Vector3(0, 0, -5);

	private bool acceptInput = true;

	public enum RVRewardType
	{
		Lives = 0,
		ExtraBalls = 1,
		ExtraGreenPegs = 2,
		SuperGuide = 3,
		RingOfFire = 4,
		TimeBombExtender = 5
	}

	public void Start() 
	{
		UltraManager ultra = SharedManagers.adsMediatorManager.GetUltra();

		if (ultra != null)
		{
			ultra.EnableVideoPlaying(true);
			// The callback is registered as this object's name plus a method name, so NoMoreOffers
			// must keep that exact name and stay public.
			ultra.SetEmptyInventoryCallback(gameObject.name, "NoMoreOffers");
		}

		SharedManagers.adsMediatorManager.safeToRestart = false;
	}


	/// <summary>
	/// The string argument is ignored; the signature fits both the empty-inventory callback and the
	/// direct call from OnButtonClicked.
	/// </summary>
	public void NoMoreOffers(string param)
	{
		LocalizationManager lmanager = SharedManagers.localizationManager;

		string error_title = lmanager.GetLocalizedString("ADS_NETWORK_ERROR_TITLE");
		string error_body = lmanager.GetLocalizedString("ADS_NETWORK_ERROR_BODY");
		NativeAlertHelper.ShowNativeAlert(error_title, error_body, gameObject, "Hide");
	}

	public void OnDestroy () 
	{
		UltraManager ultra = SharedManagers.adsMediatorManager.GetUltra();

		if (ultra != null)
		{
			ultra.EnableVideoPlaying(false);
		}

		SharedManagers.adsMediatorManager.safeToRestart = true;
	}

	public void OnButtonClicked()
	{
		if (!acceptInput || !NetworkHelper.CheckForActiveNetworkConnection(gameObject))
		{
			return;
		}
		
		// A false result means no video could start, and it is handled the same way as an empty
		// inventory.
		if (!SharedManagers.adsMediatorManager.ShowRewardVideo())
		{
			NoMoreOffers("");
		}

		// Sent after the attempt, whether or not the video started.
		MetricsManager.SendEADPCustomEvents("2654", "", "video_available", "click_watch", "", "ea_2_ad_start", "", false);
	}

	/// <summary>
	/// While false, clicks are ignored.
	/// </summary>
	public void Enable(bool e)
	{
		acceptInput = e;
	}

	public void Show(RVRewardType type, string textId)
	{
		Show(type, textId, Vector3.zero, Vector3.zero);
	}

	public void Show(RVRewardType type, string textId, Vector3 from, Vector3 to)
	{
		// Activates exactly the icon matching the type and hides the other five; a value outside
		// the enum leaves every icon as it was.
		switch( type )
		{
		case RVRewardType.ExtraBalls:
			extraBallsIcon.SetActive(true);
			livesIcon.SetActive(false);
			extraGreenPegsIcon.SetActive(false);
			superGuideIcon.SetActive(false);
			ringOfFireIcon.SetActive(false);
			timeBombExtenderIcon.SetActive(false);
			break;
		case RVRewardType.Lives:
			extraBallsIcon.SetActive(false);
			livesIcon.SetActive(true);
			extraGreenPegsIcon.SetActive(false);
			superGuideIcon.SetActive(false);
			ringOfFireIcon.SetActive(false);
			timeBombExtenderIcon.SetActive(false);
			break;
		case RVRewardType.ExtraGreenPegs:
			extraBallsIcon.SetActive(false);
			livesIcon.SetActive(false);
			extraGreenPegsIcon.SetActive(true);
			superGuideIcon.SetActive(false);
			ringOfFireIcon.SetActive(false);
			timeBombExtenderIcon.SetActive(false);
			break;
		case RVRewardType.SuperGuide:
			extraBallsIcon.SetActive(false);
			livesIcon.SetActive(false);
			extraGreenPegsIcon.SetActive(false);
			superGuideIcon.SetActive(true);
			ringOfFireIcon.SetActive(false);
			timeBombExtenderIcon.SetActive(false);
			break;
		case RVRewardType.RingOfFire:
			extraBallsIcon.SetActive(false);
			livesIcon.SetActive(false);
			extraGreenPegsIcon.SetActive(false);
			superGuideIcon.SetActive(false);
			ringOfFireIcon.SetActive(true);
			timeBombExtenderIcon.SetActive(false);
			break;
		case RVRewardType.TimeBombExtender:
			extraBallsIcon.SetActive(false);
			livesIcon.SetActive(false);
			extraGreenPegsIcon.SetActive(false);
			superGuideIcon.SetActive(false);
			ringOfFireIcon.SetActive(false);
			timeBombExtenderIcon.SetActive(true);
			break;
		}
		var anchor = gameObject.GetComponent<UIAnchor>();
		// Clearing runOnlyOnce lets the UIAnchor keep positioning the button on later updates
		// instead of only once.
		anchor.runOnlyOnce = false;
		label.text = SharedManagers.localizationManager.GetLocalizedString(textId);
	}

	/// <summary>
	/// Takes a string so it can serve as the alert's callback target; the argument is ignored.
	/// </summary>
	public void Hide(string param = "")
	{
		Destroy(gameObject);
	}
}
