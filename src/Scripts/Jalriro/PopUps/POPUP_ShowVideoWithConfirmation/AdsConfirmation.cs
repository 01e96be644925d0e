/*
 * Confirmation popup for a rewarded video. Show turns on the icon matching the reward type, sets
 * the localized label and stores an action; the button runs that action and then destroys the
 * popup. The icon switch mirrors AdsPopUpButton.Show: it activates exactly one of the six icons
 * for each enum value and leaves all of them unchanged for a value outside the enum.
 */
using UnityEngine;

public class AdsConfirmation : MonoBehaviour 
{

	public GameObject extraBallsIcon;
	public GameObject livesIcon;
	public GameObject extraGreenPegsIcon;
	public GameObject superGuideIcon;
	public GameObject ringOfFireIcon;
	public GameObject timeBombExtenderIcon;
	public UILabel label;
	private System.Action _action;
	

	/// <summary>
	/// The action may be null, in which case the button only closes the popup.
	/// </summary>
	public void Show(AdsPopUpButton.RVRewardType type, string textId, System.Action action)
	{
		switch (type)
		{
			case AdsPopUpButton.RVRewardType.ExtraBalls:
				extraBallsIcon.SetActive(true);
				livesIcon.SetActive(false);
				extraGreenPegsIcon.SetActive(false);
				superGuideIcon.SetActive(false);
				ringOfFireIcon.SetActive(false);
				timeBombExtenderIcon.SetActive(false);
				break;
			case AdsPopUpButton.RVRewardType.Lives:
				extraBallsIcon.SetActive(false);
				livesIcon.SetActive(true);
				extraGreenPegsIcon.SetActive(false);
				superGuideIcon.SetActive(false);
				ringOfFireIcon.SetActive(false);
				timeBombExtenderIcon.SetActive(false);
				break;
			case AdsPopUpButton.RVRewardType.ExtraGreenPegs:
				extraBallsIcon.SetActive(false);
				livesIcon.SetActive(false);
				extraGreenPegsIcon.SetActive(true);
				superGuideIcon.SetActive(false);
				ringOfFireIcon.SetActive(false);
				timeBombExtenderIcon.SetActive(false);
				break;
			case AdsPopUpButton.RVRewardType.SuperGuide:
				extraBallsIcon.SetActive(false);
				livesIcon.SetActive(false);
				extraGreenPegsIcon.SetActive(false);
				superGuideIcon.SetActive(true);
				ringOfFireIcon.SetActive(false);
				timeBombExtenderIcon.SetActive(false);
				break;
			case AdsPopUpButton.RVRewardType.RingOfFire:
				extraBallsIcon.SetActive(false);
				livesIcon.SetActive(false);
				extraGreenPegsIcon.SetActive(false);
				superGuideIcon.SetActive(false);
				ringOfFireIcon.SetActive(true);
				timeBombExtenderIcon.SetActive(false);
				break;
			case AdsPopUpButton.RVRewardType.TimeBombExtender:
				extraBallsIcon.SetActive(false);
				livesIcon.SetActive(false);
				extraGreenPegsIcon.SetActive(false);
				superGuideIcon.SetActive(false);
				ringOfFireIcon.SetActive(false);
				timeBombExtenderIcon.SetActive(true);
				break;
		}
		_action = action;
		label.text = SharedManagers.localizationManager.GetLocalizedString(textId);
	}
	
	public void onButtonClicked()
	{
		// The action runs before Destroy, so it still finds this popup in place.
		if (_action != null)
		{
			_action();
		}
		Destroy(gameObject);
	}

}
