/*
 * Asks whether to leave the level or keep playing. Activate stores both callbacks and localizes
 * the labels, using restart wording when isRestart is true. Each button runs its callback, if one
 * was given, before destroying the dialog.
 */
using System;
using UnityEngine;

public class GUIQuitConfirmationDialog : MonoBehaviour
{
    private const string QuitHeaderString = "QuitDlgTitleID";
    private const string RestartHeaderString = "RestartDlgTitleID";
    private const string SubHeaderString = "QuitDlgTextID";
    private const string PlayString = "PlayOnBtnID";
    private const string QuitString = "EndGameBtnID";
    private const string RestartString = "RestartBtnID";

    public UILabel headerText;
    public UILabel subHeaderText;
    public UILabel playText;
    public UILabel quitText;

    private System.Action _resumeCallback = null;
    private System.Action _quitCallback = null;

    public void Activate(bool isRestart, System.Action resumeCallback, System.Action quitCallback)
    {
        _resumeCallback = resumeCallback;
        _quitCallback = quitCallback;

        var lm = SharedManagers.localizationManager;

        headerText.text = lm.GetLocalizedString(isRestart ? RestartHeaderString : QuitHeaderString);
        subHeaderText.text = lm.GetLocalizedString(SubHeaderString);
        playText.text = lm.GetLocalizedString(PlayString);
        quitText.text = lm.GetLocalizedString(isRestart ? RestartString : QuitString);
        // The subheader is hidden when the loaded scene's level was already completed or unlimited
        // lives are active.
        if (SharedManagers.levelManager.HasCompletedLevel(Application.loadedLevelName) ||
        	PersistedDataManager.instance.GetUnlimitedLivesActive())
			subHeaderText.gameObject.SetActive(false);
    }

    private void CloseDialog()
    {
        Destroy(this.gameObject);
    }

    public void OnQuitButtonRelease()
    {
        if (_quitCallback != null)
        {
            _quitCallback();
        }

        CloseDialog();
    }

    public void OnPlayButtonRelease()
    {
        if (_resumeCallback != null)
        {
            _resumeCallback();
        }

        CloseDialog();
    }
}
