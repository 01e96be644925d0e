using UnityEngine;
using System;
using System.Collections.Generic;

// A single object to use for exclusively handling tutorials that require lightboxes and raise parts of the level UI in a whitelist
// The tutorial object is built up by TutorialState structures that indicate a sequence UI objects that are whitelisted along with blacklisted
// objects (e.g., HUD icons or buttons) and text boxes / dialogs to show, as well as the LightboxAndWhitelist object used to
// orchestrate the visuals of the tutorial.
[RequireComponent(typeof(LightboxAndWhitelist))]
public class TutorialHandler : MonoBehaviour
{
    public List<Tutorial> tutorials;

    // The tutorial lightbox, which serves as a parent to set all lightbox visuals for
    private LightboxAndWhitelist _lightbox;

    // Current tutorial and the index of its current state
    private Tutorial _currentTutorial;
    private int _currentStateIndex;

    // GameObjects that are dependently created and destroyed for particular states
    private GameObject _currentTutorialDialog;
    private GameObject _currentArrowGameObject;

    /// <summary>
    /// The delegate is cached so that Remove finds the very instance that Add registered.
    /// </summary>
    private EventDelegate _GoToNextStateAsEventDelegate;

    int telemetry_tutorial_step = 0;

    private void Start()
    {
        // Because the dialogs are UI dialogs and NGUI back button groups can only contain EventDelegate objects,
        // convert the GoToNextState method into an EventDelegate, which GoToNextState can be subscribed to as well via overloading
        _GoToNextStateAsEventDelegate = new EventDelegate(GoToNextState);
    }

    public bool IsTutorialActive()
    {
        return _currentTutorial != null;
    }

    // Look up the tutorial by name, if there is one, and set it up for use
    public void StartTutorial(string name)
    {
        // Only one tutorial runs at a time. A tutorial ends when GoToNextState moves past its last
        // state.
        if (_currentTutorial != null)
        {
            throw new System.Exception("Starting a tutorial while one is still in progress");
        }

        // RequireComponent guarantees this component exists; it is fetched on first use.
        if (_lightbox == null)
        {
            _lightbox = gameObject.GetComponent<LightboxAndWhitelist>();
        }

        int numTutorials = tutorials.Count;

        for (int tutorialIndex = 0; tutorialIndex < numTutorials; tutorialIndex++)
        {
            Tutorial tutorial = tutorials[tutorialIndex];

            // The match is exact and case-sensitive, and the first tutorial with the name wins.
            if (tutorial.name == name)
            {
                _currentTutorial = tutorial;
                break;
            }
        }

        // For an unknown name, nothing starts and no telemetry step is sent.
        if (_currentTutorial == null)
        {
            Debug.LogWarning("_currentTutorial is null");
            return;
        }

        _currentStateIndex = 0;
        ProcessCurrentState();

		// The step counter is never reset, so it keeps counting across tutorials run by this
		// handler. Each start and each advance, including the final one, uses one step.
		MetricsManager.SendPELBERIXCustomEvents("2644", "FUNNEL_PROGRESS", MetricsManager.telemetry_ldn, "tutorial_step_" + telemetry_tutorial_step++, "", "", "", false);
    }

    private void ProcessCurrentState()
    {
        // Create must run before Register, because registration looks for the dialog that creation
        // spawns.
        CreateTutorialForCurrentState();
        RegisterCallbacksForCurrentState();
    }

    // Parameterless form for callbacks without arguments
    private void GoToNextState()
    {
        GoToNextState(null);
    }

    // Go to the next state, if there is no next state, End the tutorial
    // Argument is needed to work with NGUI callbacks
    private void GoToNextState(GameObject thisJustNeededToCompileNGUICallbacks = null)
    {
        // This must run before the index moves, since it reads the current state's objects and
        // dialog.
        UnregisterCallbacksForCurrentState();
        _lightbox.ClearLightbox();

        _currentStateIndex++;
        
        if (_currentStateIndex >= _currentTutorial.states.Count)
        {
            // End the tutorial
            _currentStateIndex = -1;
            // An index of -1 and a null tutorial mark that nothing is running, so IsTutorialActive
            // returns false and StartTutorial may be called again.
            _currentTutorial = null;

            DestroyStateGameObjects();
        }
        else
        {
            // Go to the next tutorial state
            ProcessCurrentState();
        }

		MetricsManager.SendPELBERIXCustomEvents("2644", "FUNNEL_PROGRESS", MetricsManager.telemetry_ldn, "tutorial_step_" + telemetry_tutorial_step++, "", "", "", false);
	}

    private void DestroyStateGameObjects()
    {
        if (_currentTutorialDialog != null)
        {
            Destroy(_currentTutorialDialog);
            _currentTutorialDialog = null;
        }
        if (_currentArrowGameObject != null)
        {
            Destroy(_currentArrowGameObject);
            _currentArrowGameObject = null;
        }
    }

    #region Callbacking for state using GameObject
    private void CreateTutorialForCurrentState()
    {
        TutorialState state = _currentTutorial.states[_currentStateIndex];

        // With reuse, the previous dialog and arrow survive and are only repositioned and refilled
        // below.
        if (!state.reuseObjectsFromPrevState)
        {
            DestroyStateGameObjects();
        }

        // The list is copied so that adding the dialog and arrow doesn't change the serialized
        // list.
        List<GameObject> whitelist = new List<GameObject>(state.whitelistedObjects);

        // A new dialog is spawned only when none is kept, so a reused dialog ignores this state's
        // dialogPrefab.
        if (_currentTutorialDialog == null && state.dialogPrefab != null)
        {
            _currentTutorialDialog = DialogManager.SpawnDialog(state.dialogPrefab, true);
        }
        if (_currentTutorialDialog != null)
        {
            Transform currentTutorialDialogTransform = _currentTutorialDialog.transform;
            currentTutorialDialogTransform.localPosition = state.dialogPosition;

            whitelist.Add(_currentTutorialDialog);

            TutorialText tutorialText = _currentTutorialDialog.GetComponent<TutorialText>();

            if (tutorialText != null)
            {
                tutorialText.SetStringIDs(state.stringIDs);
            }
        }

        // A kept arrow is still shown even if this state's useArrow is false.
        if (state.useArrow && _currentArrowGameObject == null)
        {
            _currentArrowGameObject = (GameObject) Instantiate(state.arrowPrefab);
        }
        if (_currentArrowGameObject != null)
        {
            Transform currentArrowPrefabTransform = _currentArrowGameObject.transform;
            currentArrowPrefabTransform.localPosition = state.arrowPosition;
            // The scale goes to the arrow's first child, so arrowPrefab needs at least one child.
            // The rotation is set in world space.
            currentArrowPrefabTransform.GetChild(0).localScale = state.arrowScale;
            currentArrowPrefabTransform.eulerAngles = state.arrowRotation;

            whitelist.Add(_currentArrowGameObject);
        }

        _lightbox.CreateLightbox(whitelist.ToArray(), state.blacklistedObjects.ToArray());
    }

    private void RegisterCallbacksForCurrentState()
    {
        TutorialState state = _currentTutorial.states[_currentStateIndex];
        List<GameObject> whitelist = state.whitelistedObjects;

        int numWhitelistedObjects = whitelist.Count;

        // Clicking any whitelisted object advances the state. The dialog and arrow were added only
        // to the lightbox copy and get no click handler here.
        for (int whitelistedObjectIndex = 0; whitelistedObjectIndex < numWhitelistedObjects; whitelistedObjectIndex++)
        {
            if (_lightbox.useNGUI)
            {
                UIEventListener listener = UIEventListener.Get(whitelist[whitelistedObjectIndex]);
                if (listener != null)
                {
                    listener.onClick += GoToNextState;
                }
            }
            else
            {
                tk2dUIItem uiItem = whitelist[whitelistedObjectIndex].GetComponent<tk2dUIItem>();
                if (uiItem != null)
                {
                    uiItem.OnClick += GoToNextState;
                }
            }
        }

        if (_currentTutorialDialog != null)
        {
            if (state.dialogHasNextButton)
            {
                // Only the first UIButton under the dialog is treated as the next button.
                UIButton nextButton = _currentTutorialDialog.GetComponentInChildren<UIButton>();

                if (nextButton != null)
                {
                    UIEventListener nextButtonEventListener = UIEventListener.Get(nextButton.gameObject);

                    if (nextButtonEventListener != null)
                    {
                        nextButtonEventListener.onClick += GoToNextState;
                    }
                }
            }

            if (state.dialogSupportsBackButton)
            {
                BackButton backButton = _currentTutorialDialog.GetComponentInChildren<BackButton>();
                if (backButton != null)
                {
                    backButton.onClick.Add(_GoToNextStateAsEventDelegate);
                }
            }
        }
    }
    
    // Undo the callback registration at the end of the state
    private void UnregisterCallbacksForCurrentState()
    {
        // This mirrors the registration and must see the same state index and dialog. It therefore
        // runs before the index changes and before the dialog is destroyed.
        TutorialState state = _currentTutorial.states[_currentStateIndex];
        List<GameObject> whitelist = state.whitelistedObjects;

        int numWhitelistedObjects = whitelist.Count;

        for (int whitelistedObjectIndex = 0; whitelistedObjectIndex < numWhitelistedObjects; whitelistedObjectIndex++)
        {
            if (_lightbox.useNGUI)
            {
                UIEventListener listener = UIEventListener.Get(whitelist[whitelistedObjectIndex]);
                if (listener != null)
                {
                    listener.onClick -= GoToNextState;
                }
            }
            else
            {
                tk2dUIItem uiItem = whitelist[whitelistedObjectIndex].GetComponent<tk2dUIItem>();
                if (uiItem != null)
                {
                    uiItem.OnClick -= GoToNextState;
                }
            }
        }

        if (_currentTutorialDialog != null)
        {
            if (state.dialogHasNextButton)
            {
                UIButton nextButton = _currentTutorialDialog.GetComponentInChildren<UIButton>();

                if (nextButton != null)
                {
                    UIEventListener nextButtonEventListener = UIEventListener.Get(nextButton.gameObject);

                    if (nextButtonEventListener != null)
                    {
                        nextButtonEventListener.onClick -= GoToNextState;
                    }
                }
            }

            if (state.dialogSupportsBackButton)
            {
                BackButton backButton = _currentTutorialDialog.GetComponentInChildren<BackButton>();
                if (backButton != null)
                {
                    backButton.onClick.Remove(_GoToNextStateAsEventDelegate);
                }
            }
        }
    }
    #endregion
}
