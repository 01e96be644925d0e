/*
 * Starts a first-level tutorial the first time the board reaches ReadyToShoot. By default it runs
 * the "PassiveInputTutorial" on the attached TutorialHandler. When the A/B flag is on, it runs an
 * active two-step tutorial instead. The swipe step listens to pan and release gestures on the
 * touch target while tapping is disabled. It gives way to the tap step once a release comes after
 * the cannon has tilted far enough. The tap step ends on the first recognized tap. Start and
 * ApplyABTestVariables both copy the flag into the objectives manager's loopHighlight so the
 * highlight matches the chosen tutorial.
 */
using UnityEngine;
using System.Collections.Generic;
using TouchScript.Gestures;
using TouchScript.Events;

// Control various tutorials at the start of the first level, including:
// * Initial swipe-to-aim tutorial that changes based on the user's aim behavior
// * Tap-to-fire tutorial, with visuals and a delay, cleared by the user tapping on the cannon
public class FirstLevelTutorial : MonoBehaviour, ABTestable
{
    private Transform _shooterTransform;
    private TouchTargetController _touchTarget;
    /// <summary>
    /// Makes the tutorial start only once; every later change to ReadyToShoot is ignored.
    /// </summary>
    private bool _tutorialTriggered = false;
    /// <summary>
    /// Largest absolute cannon tilt in degrees seen during the swipe step. It is only ever raised,
    /// never reset, so small pans cannot lower it.
    /// </summary>
    private float _widestAngle;

    // Visuals for the active tutorial states
    public GameObject swipeHand;
    public GameObject tapHands;
    public GameObject bgGlow;
    public UILabel fueText;

    // A/B test variable for the tutorial type in use, and associated constants
    private const string ABTestVariableFUETutorialType = "use_active_input_fue_tutorial";
    public bool useActiveInputTutorial = false;
    public float swipeAngleThreshold;

    // Localization IDs for the UILabels in the active tutorial states
    private const string SwipeToAimLocalizationID = "FUESwipeToAim";
    private const string TapToFireLocalizationID = "FUETapToFire";

    #region MonoBehaviour Methods
    private void Start()
    {
        Managers.boardManager.OnStateChanged += OnStateChanged;
        Managers.objectivesManager.loopHighlight = useActiveInputTutorial;
        SharedManagers.abTestManager.RegisterTestable(this);

        _touchTarget = Managers.objectRegistry.touchTarget;
        _shooterTransform = Managers.objectRegistry.primaryShooter.rotationPoint.transform;
    }

    private void OnDestroy()
    {
        SharedManagers.abTestManager.UnregisterTestable(this);
    }
    #endregion

    #region Event Handlers
    private void OnStateChanged(BoardManager.State newState)
    {
        if (_tutorialTriggered == false && newState == BoardManager.State.ReadyToShoot)
        {
            _tutorialTriggered = true;
            StartTutorial();
        }
    }
    #endregion

    #region Tutorial Methods
    private void StartTutorial()
    {
        // Trigger the active tutorial if it's enabled by the test, otherwise start the default input tutorial
        if (useActiveInputTutorial)
        {
            SetupActiveSwipeState();
        }
        else
        {
            // The handler throws if another of its tutorials is still in progress.
            TutorialHandler tutorialHandler = GetComponent<TutorialHandler>();
            tutorialHandler.StartTutorial("PassiveInputTutorial");
        }
    }
    #endregion

    #region Active Swipe Tutorial
    private void SetupActiveSwipeState()
    {
        PanGesture panGesture = _touchTarget.GetComponent<PanGesture>();
        panGesture.StateChanged += PanStateChanged;

        ReleaseGesture releaseGesture = _touchTarget.GetComponent<ReleaseGesture>();
        releaseGesture.StateChanged += ReleaseStateChanged;

        TapGesture tapGesture = _touchTarget.GetComponent<TapGesture>();
        // Keeps the player from firing during the swipe step; CleanupActiveSwipeState enables it
        // again.
        tapGesture.enabled = false;

        swipeHand.SetActive(true);
        bgGlow.SetActive(true);
        fueText.gameObject.SetActive(true);
        fueText.text = SharedManagers.localizationManager.GetLocalizedString(SwipeToAimLocalizationID);
    }

    private void PanStateChanged(object sender, GestureStateChangeEventArgs args)
    {
        if (args.State == Gesture.GestureState.Changed)
        {
            // Unity reports eulerAngles in the 0 to 360 range. Folding the angle into -180 to 180
            // makes left and right tilts compare equally, for example 340 becomes -20 and then 20
            // after Abs.
            float angle = _shooterTransform.rotation.eulerAngles.z;

            if (angle > 180)
            {
                angle -= 360;
            }

            if (angle < -180)
            {
                angle += 360;
            }

            // Only the size of the tilt counts, so swiping far in either direction meets the
            // threshold.
            _widestAngle = Mathf.Max(Mathf.Abs(angle), _widestAngle);
        }
    }
    
    private void ReleaseStateChanged(object sender, GestureStateChangeEventArgs args)
    {
        // A release after a swipe below swipeAngleThreshold leaves the swipe step running, so the
        // player must try again.
        if (args.State == Gesture.GestureState.Recognized && _widestAngle >= swipeAngleThreshold)
        {
            // Cleanup comes first so that tapping is enabled again and the swipe handlers are
            // detached before the tap step subscribes.
            CleanupActiveSwipeState();
            SetupActiveTapState();
        }
    }

    private void CleanupActiveSwipeState()
    {
        PanGesture panGesture = _touchTarget.GetComponent<PanGesture>();
        panGesture.StateChanged -= PanStateChanged;

        ReleaseGesture releaseGesture = _touchTarget.GetComponent<ReleaseGesture>();
        releaseGesture.StateChanged -= ReleaseStateChanged;

        TapGesture tapGesture = _touchTarget.GetComponent<TapGesture>();
        tapGesture.enabled = true;

        swipeHand.SetActive(false);
        bgGlow.SetActive(false);
    }
    #endregion

    #region Active Tap Tutorial
    private void SetupActiveTapState()
    {
        TapGesture tapGesture = _touchTarget.GetComponent<TapGesture>();
        tapGesture.StateChanged += OnTapGesture;

        tapHands.SetActive(true);
        bgGlow.SetActive(true);
        // fueText is still active from the swipe step, so only its text changes here.
        fueText.text = SharedManagers.localizationManager.GetLocalizedString(TapToFireLocalizationID);
    }

    private void OnTapGesture(object sender, GestureStateChangeEventArgs args)
    {
        if (args.State == Gesture.GestureState.Recognized)
        {
            CleanupActiveTapState();
        }
    }

    private void CleanupActiveTapState()
    {
        TapGesture tapGesture = _touchTarget.GetComponent<TapGesture>();
        // Detaching here makes later taps leave the finished tutorial alone.
        tapGesture.StateChanged -= OnTapGesture;

        tapHands.SetActive(false);
        bgGlow.SetActive(false);
        fueText.gameObject.SetActive(false);
    }
    #endregion

    #region Implementation of ABTestable
    public string GetABTestResourceID()
    {
        // The resource ID is the same string as the variable key read in ApplyABTestVariables.
        return ABTestVariableFUETutorialType;
    }

    public void ApplyABTestVariables(Dictionary<string, string> variables)
    {
        if (variables.ContainsKey(ABTestVariableFUETutorialType))
        {
            string stringValue = variables[ABTestVariableFUETutorialType];
            ABTestManager.TryConvertValueAbsolute(stringValue, ref useActiveInputTutorial);
            // Keeps the objectives highlight in step with the flag, since the flag may arrive
            // after Start has already copied it.
            Managers.objectivesManager.loopHighlight = useActiveInputTutorial;
        }
    }
    #endregion
}
