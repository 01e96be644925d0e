using UnityEngine;

/*
 * This script deals with the callback function called on a button release.
 */
public class GUIFUEDialogHandler : MonoBehaviour {

	public System.Action OnRelease;

	public GUIFUEDialogHandler()
	{
	}

	public void OnCloseRelease()
	{
		// With no handler assigned, releasing the button does nothing.
		if (OnRelease != null)
		{
			OnRelease();
		}
	}

	public void OnBackButtonClicked()
	{
		Managers.boardManager.ReturnToMetaMap();
	}
}
