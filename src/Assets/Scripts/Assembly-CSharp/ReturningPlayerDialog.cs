using UnityEngine;

/// <summary>
/// This dialog is to inform players about the impending player-friendly re-start
/// </summary>
public class ReturningPlayerDialog : MonoBehaviour
{
	private const string titleLocalizationID = "ReturningPlayerDialogTitleID";
	private const string contentLocalizationID = "ReturningPlayerDialogDescriptionID";
	private const string buttonLocalizationID = "ReturningPlayerDialogButtonID";

	/// <summary>
	/// The title label object
	/// </summary>
	public UILabel title;
	/// <summary>
	/// The content label object for the description of what is going to happen
	/// </summary>
	public UILabel content;
	/// <summary>
	/// The button's label
	/// </summary>
	public UILabel buttonLabel;

	/// <summary>
	/// The identifier for where the player will go upon completing this episode
	/// </summary>
	public string endOfGameNextMasterID;

	/// <summary>
	/// Set through SetOnCloseCallback; when null, the button only destroys the dialog.
	/// </summary>
	private System.Action _onCloseCallback = null;

	/// <summary>
	/// endOfGameNextMasterID must be set before Start; its localized text replaces {MASTER} in the
	/// description.
	/// </summary>
	void Start()
	{
		LocalizationManager localizationManager = SharedManagers.localizationManager;

		// Create the variable token-replacement dictionary
		var variables = new System.Collections.Generic.Dictionary<string, string>()
		{
			{"{MASTER}", localizationManager.GetLocalizedString(endOfGameNextMasterID)}
		};

		// Update the UILabels
		title.text = localizationManager.GetLocalizedString(titleLocalizationID);
		content.text =  localizationManager.GetLocalizedString(contentLocalizationID, variables);
		buttonLabel.text = localizationManager.GetLocalizedString(buttonLocalizationID);
	}

	public void SetOnCloseCallback(System.Action onCloseCallback)
	{
		this._onCloseCallback = onCloseCallback;
	}

	public void OnButtonPress()
	{
		// The callback runs before the dialog is destroyed.
		if (_onCloseCallback != null)
			_onCloseCallback();

		Destroy(gameObject);
	}
}
