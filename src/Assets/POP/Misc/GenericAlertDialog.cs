/*
 * Fills a dialog's title, body and button labels with text looked up from three localization IDs,
 * and removes the whole dialog object when its button is pressed.
 */
using UnityEngine;

public class GenericAlertDialog : MonoBehaviour {
	public UILabel title;
	public UILabel content;
	public UILabel buttonLabel;
	
	public void SetText(string titleLocalizationID, string contentLocalizationID, string buttonLocalizationID) {
		LocalizationManager localizationManager = SharedManagers.localizationManager;
		title.text = localizationManager.GetLocalizedString(titleLocalizationID);
		content.text = localizationManager.GetLocalizedString(contentLocalizationID);
		buttonLabel.text = localizationManager.GetLocalizedString(buttonLocalizationID);
	}
	
	public void OnButtonPress() {
		Destroy(gameObject);
	}
}
