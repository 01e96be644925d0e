/*
 * Shows a sequence of dialog popups one at a time, each dismissal destroying the current popup and
 * opening the next, then invokes a completion callback. ShowMasterDialogs uses the
 * inspector-assigned list and the OnMasterDialogsComplete event. It plays the list only if the
 * level name differs from the last one shown, the looked-up level has no stars and no screenshot
 * is pending; otherwise it calls the callback at once. ShowMasterDialogList plays any supplied
 * list unconditionally. Both set the current list, callback and text-index mode that
 * ShowMasterDialog and OnDialogComplete read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MasterDialogManager : MonoBehaviour {
	/// <summary>
	/// Static, so it outlives this component being destroyed and recreated; reloading the same
	/// level does not replay its dialogs until another level has shown some.
	/// </summary>
	private static string _lastLevelShown = string.Empty;

	public List<MasterDialogData> dialogList;
    public GameObject masterDialogPrefab;
    private List<MasterDialogData> _currentDialogList;
    private Action _currentCompleteCallback;
    private bool _useTextIndex = true;

    public event Action OnMasterDialogsComplete;
	
	public void ShowMasterDialogs() {
        _currentDialogList = dialogList;
        // Copies the event's current delegate, so handlers added after this call are not invoked
        // for this run.
        _currentCompleteCallback = OnMasterDialogsComplete;
        _useTextIndex = true;

        string currentLevel = Application.loadedLevelName;
        // Levels in a series look up stars under the id GetFinalLevelInSeries returns rather than
        // under their own name.
        string id = SharedManagers.levelManager.isLevelInSeries() ? SharedManagers.levelManager.GetFinalLevelInSeries(currentLevel) : currentLevel;

        bool completed = PersistedDataManager.instance.GetLevelMaxStars(id) > 0;
         

        if (_currentDialogList.Count > 0 && _lastLevelShown != currentLevel && !completed && !ScreenshotUtility.IsWaitingToTakeScreenshot()) {
            _lastLevelShown = currentLevel;
            ShowMasterDialog(0);
        }
        else if (_currentCompleteCallback != null) {
            _currentCompleteCallback();
        }
	}

    public void ShowMasterDialogList(List<MasterDialogData> customDialogList, Action completeCallback) {
        _currentDialogList = customDialogList;
        _currentCompleteCallback = completeCallback;
        _useTextIndex = false;
        ShowMasterDialog(0);
    }

    private void ShowMasterDialog(int index) {
        // The funnel label is one-based: index 0 reports dialog_1.
        MetricsManager.SendPELBERIXCustomEvents("2644", "FUNNEL_PROGRESS", MetricsManager.telemetry_ldn, "dialog_" + (index + 1), string.Empty, string.Empty, string.Empty, false);

        MasterDialogData dialogData = _currentDialogList[index];

        // A dialog with an override prefab skips the standard MasterDialog setup and the open
        // sound; it completes when its tk2dUIItem, or failing that its GUIFUEDialogHandler, is
        // released.
        if (dialogData.overrideWithPrefab == null) {
            GameObject dialogObject = (GameObject)Instantiate(masterDialogPrefab);
            dialogObject.transform.parent = Managers.objectRegistry.levelObjects.transform;

            MasterDialog dialog = dialogObject.GetComponent<MasterDialog>();
            if (_useTextIndex) {
                dialog.InitializeFrom(dialogData, index);
            }
            else {
                dialog.InitializeFromData(dialogData);
            }
            // index and dialogObject are captured per call, so each dismissal advances from the
            // dialog it belongs to.
            dialog.SetDismissAction(() => {
                OnDialogComplete(index, dialogObject);
            });
            Managers.soundManager.MasterDialogBoxOpen(dialogData);
        }
        else if (dialogData.overrideWithPrefab != null){
            GameObject dialogSprite = (GameObject)Instantiate(dialogData.overrideWithPrefab);
            var button = dialogSprite.GetComponentInChildren<tk2dUIItem>();			
            if (button != null) {
                button.OnRelease += () => {
                    OnDialogComplete(index, dialogSprite);
                };
            }
            else {			
                var button2 = dialogSprite.GetComponentInChildren<GUIFUEDialogHandler>();
                button2.OnRelease += () => {
                    OnDialogComplete(index, dialogSprite);
                };
            }	
			
            return;
        }
    }

    private void OnDialogComplete(int index, GameObject dialogObject) {
        Destroy(dialogObject);

        // With three dialogs, completing index 1 opens index 2; completing index 2 fails 2 < 2 and
        // fires the callback.
        if (index < _currentDialogList.Count - 1) {
            ShowMasterDialog(index + 1);
        }
        else if (_currentCompleteCallback != null) {
            _currentCompleteCallback();
        }
    }

}
