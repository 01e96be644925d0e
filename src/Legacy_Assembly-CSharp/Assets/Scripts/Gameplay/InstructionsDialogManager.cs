/*
 * Shows the listed instruction dialogs one at a time in list order, then raises
 * OnInstructionsDialogsComplete. Each dialog is created under the level objects; dismissing it
 * destroys it and opens the next index. An empty list or a pending screenshot raises the event at
 * once with no dialog.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class InstructionsDialogData {
	public string instructionsText;
	public string buttonText = "OK";
}

public class InstructionsDialogManager : MonoBehaviour {

	public GameObject instructionsDialogPrefab;

	public List<InstructionsDialogData> dialogList;

	public event Action OnInstructionsDialogsComplete;
	
	public void ShowInstructionsDialogs () {
		if (dialogList.Count > 0 && !ScreenshotUtility.IsWaitingToTakeScreenshot()) {
		    ShowInstructionsDialog(0);
		} else if (OnInstructionsDialogsComplete != null) {
			OnInstructionsDialogsComplete();
		}
	}

	public void ShowInstructionsDialog (int index) {
		GameObject dialogObject = (GameObject) Instantiate(instructionsDialogPrefab);
		dialogObject.transform.parent = Managers.objectRegistry.levelObjects.transform;

		InstructionsDialog dialog = dialogObject.GetComponent<InstructionsDialog>();
		dialog.InitializeFrom(dialogList[index]);
		// The closure holds this dialog's index and object, so each dismissal destroys the right
		// dialog and opens the one after it.
		dialog.SetDismissAction(() => OnDialogComplete(index, dialogObject));
	}

	void OnDialogComplete (int index, GameObject dialogObject) {
		Destroy(dialogObject);

		// After the last index the chain ends and the completion event fires.
		if (index < dialogList.Count - 1) {
			ShowInstructionsDialog(index + 1);
		} else if (OnInstructionsDialogsComplete != null) {
			OnInstructionsDialogsComplete();
		}
	}
}
