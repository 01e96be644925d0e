/*
 * Dialog showing a master character sprite with a localized speech bubble and button. The text IDs
 * come either from the level name and an index or straight from MasterDialogData, and both paths
 * instantiate the sprite prefab in the placeholder's place. The button runs an optional dismiss
 * action, and the back button returns to the meta map.
 */
using UnityEngine;

public class MasterDialog : MonoBehaviour
{
	public GameObject masterSpritePlaceholder;

	public UILabel speechBubbleTextMesh;

	public UILabel buttonTextMesh;

	private System.Action _dismissAction;
	
	public void InitializeFrom(MasterDialogData data, int index)
	{
		var level = Managers.boardManager.levelDescriptiveName;
		// E.g. level name L with index 2 gives master_dialog_L_2_text and master_dialog_L_2_btn.
		var masterSpeechBubleStringID = string.Format("master_dialog_{0}_{1}_text", level, index);
		var masterSpeechButtonStringID = string.Format("master_dialog_{0}_{1}_btn", level, index);

		InitializeSpriteAndText( data.masterSpritePrefab, masterSpeechBubleStringID, masterSpeechButtonStringID );

	}

	public void InitializeFromData(MasterDialogData data)
	{
		InitializeSpriteAndText( data.masterSpritePrefab, data.speechBubbleText, data.buttonText );

	}

	private void InitializeSpriteAndText(GameObject masterSpritePrefab, string textID, string btnID)
	{
		GameObject masterSpriteObj = (GameObject)GameObject.Instantiate(masterSpritePrefab);
		// The sprite becomes a sibling of the placeholder with the same local position and scale,
		// and then the placeholder is hidden so only the new sprite shows.
		masterSpriteObj.transform.parent = masterSpritePlaceholder.transform.parent;
		masterSpriteObj.transform.localPosition = masterSpritePlaceholder.transform.localPosition;
		masterSpriteObj.transform.localScale = masterSpritePlaceholder.transform.localScale;

		masterSpritePlaceholder.SetActive(false);

		LocalizationManager localizationManager = SharedManagers.localizationManager;

		speechBubbleTextMesh.text = localizationManager.GetLocalizedString(textID);
		buttonTextMesh.text = localizationManager.GetLocalizedString(btnID);
	}

	public void SetDismissAction(System.Action action)
	{
		_dismissAction = action;
	}
	
	/// <summary>
	/// The dialog is not destroyed here; the dismiss action decides what follows.
	/// </summary>
	public void OnButtonRelease()
	{
		if (_dismissAction != null)
		{
			_dismissAction();
		}
	}

	public void OnBackButtonClicked()
	{
		Managers.boardManager.ReturnToMetaMap();
	}
}
