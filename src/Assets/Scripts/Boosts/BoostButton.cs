/*
 * Drives one boost button on the board. It disables itself unless its boost is unlocked and
 * belongs to the current battle mode, toggles the boost on click, and keeps the counter text in
 * step with inventory through boost manager events. Once objectives are initialized, it decides
 * for each level whether to hook an intro tutorial, a post-level tutorial or a reminder onto board
 * state changes, and each hook removes itself after it fires. The active and in-tutorial flags
 * last for one shot, because the board's shot setup event clears them.
 */
using System;
using UnityEngine;

public class BoostButton : MonoBehaviour 
{
	public bool available;
	public bool isBossBattleBoost;
	public Boost.BoostType boostType;
	public tk2dTextMesh counterText;
    public GameObject icon;

    /// <summary>
    /// True while this button has activated its boost during the current shot; ResetFlags and
    /// matching deactivation events clear it, so the next click activates again.
    /// </summary>
    private bool _boostActive;
	/// <summary>
	/// Set when a tutorial is started from this button; while it is true, a click cannot deactivate
	/// the boost.
	/// </summary>
	private bool _inTutorial = false;
    private BoostManager _boostManager;
    private TutorialHandler _tutorialHandler;
    private Boost _boost;

	private void Start()
	{
        _boostManager = SharedManagers.boostManager;

        // A locked boost disables the whole object before any subscriptions are made, so it never
        // reacts to clicks or events.
        if (!_boostManager.IsBoostUnlocked(boostType))
        {
            gameObject.SetActive(false);
            return;
        }
		
        // A boss-battle button shows only during a boss battle, and a normal button only outside
        // one.
        if (Managers.bossBattleManager.isBossBattleActive != isBossBattleBoost)
        {
            gameObject.SetActive(false);
            return;
        }

		// Unavailable buttons stay visible but hide their icon and count, and they get no click
		// handler or event subscriptions.
		if (available)
        {
			tk2dUIItem item = GetComponent<tk2dUIItem>();
			item.OnClick += OnClick;

			UpdateCounterText();

			_boostManager.OnBoostActivated += OnBoostModified;
			_boostManager.OnBoostDeactivated += OnBoostDeactivated;
			_boostManager.OnBoostInventoryChanged += OnBoostModified;
            // Tutorial checks run when objectives are initialized; the reminder path reads the
            // level's primary objective.
            Managers.objectivesManager.OnObjectivesInitialized += CheckForBoostTutorial;
            Managers.boardManager.OnShotSetup += ResetFlags;

            // Boost components are indexed by the enum value, so the boosts array must follow
            // BoostType order.
            _boost = _boostManager.boosts[(int)boostType];
            _tutorialHandler = GetComponent<TutorialHandler>();
        }
        else
        {
            icon.SetActive(false);
            counterText.gameObject.SetActive(false);
        }
	}

    /// <summary>
    /// This method gets called every level in order to evaluate which tutorials this instance of the boost button is responsible for.
    /// </summary>
	private void CheckForBoostTutorial()
	{
        // No tutorials or reminders are hooked while a screenshot is pending.
        if (ScreenshotUtility.IsWaitingToTakeScreenshot())
        {
            return;
        }
        
        if (_boost == null || _tutorialHandler == null)
            return;

        string currentLevel = Application.loadedLevelName;
        // On the boost's unlock level, the intro tutorial is hooked only on the first attempt and
        // the post-level tutorial only until the level is completed; on other levels, only the
        // reminder can apply.
        if (_boost.unlockedAtLevel == currentLevel)
        {
            if (!String.IsNullOrEmpty(_boost.tutorialName) && SharedManagers.levelManager.IsFirstAttemptAtCurrentLevel())
            {
                Managers.boardManager.OnStateChanged += StartBoostTutorial;
            }
            if (!String.IsNullOrEmpty(_boost.postLevelTutorialName) && !SharedManagers.levelManager.HasCompletedLevel(currentLevel))
            {
                Managers.boardManager.OnStateChanged += StartPostLevelBoostTutorial;
                // IsPostLevelTutorialDone is registered as a level-completion condition and
                // returns false while a tutorial is active.
                Managers.boardManager.AllowLevelToComplete += IsPostLevelTutorialDone;
            }
        }
        else
        {
            if (_boost.ShouldShowBoostReminder() && !String.IsNullOrEmpty(_boost.reminderTutorialName))
            {
                int inventoryCount = BoostManager.GetBoostInventoryCount(boostType);
                // An empty inventory is topped up with reminderSeedAmount before the reminder is
                // hooked; with a seed amount of 0, nothing is granted.
                if (inventoryCount == 0 && _boost.reminderSeedAmount > 0)
                {
                    _boostManager.GrantBoosts(boostType, _boost.reminderSeedAmount, null, true);
                }
                Managers.boardManager.OnStateChanged += StartBoostReminder;
            }
        }
	}

    private bool IsPostLevelTutorialDone()
    {
        return !_tutorialHandler.IsTutorialActive();
    }

    private void StartPostLevelBoostTutorial(BoardManager.State state)
    {
        // Reacts only to the post-level tutorial state and unsubscribes at once; a lost level
        // (objectives unmet, or a boss score not higher) stops here with no seeding and no
        // tutorial.
        if (state == BoardManager.State.PostLevelTutorial)
        {
            Managers.boardManager.OnStateChanged -= StartPostLevelBoostTutorial;
            bool success;

            var bossBattleManager = Managers.bossBattleManager;
            if (bossBattleManager.isBossBattleActive)
            {
                success = bossBattleManager.IsPlayersScoreHigher();
            }
            else
            {
                success = Managers.objectivesManager.AreAllObjectivesSatisfied();
            }

            if (success == false)
            {
                return;
            }

            // The tutorial starts only if SeedBoostPostLevel granted boosts, which needs
            // seedAmount above 1.
            if (_boost.SeedBoostPostLevel())
            {
                _tutorialHandler.StartTutorial(_boost.postLevelTutorialName);
                _inTutorial = true;
            }
        }

    }

    /// <summary>
    /// Detaches from the manager events subscribed in Start, so a destroyed button stops receiving
    /// these callbacks.
    /// </summary>
    private void OnDestroy()
    {
        _boostManager.OnBoostActivated -= OnBoostModified;
        _boostManager.OnBoostDeactivated -= OnBoostDeactivated;
        _boostManager.OnBoostInventoryChanged -= OnBoostModified;
        Managers.boardManager.OnShotSetup -= ResetFlags;
    }
    
    void OnBoostDeactivated(Boost.BoostType deactivatedBoostType)
    {
        if (deactivatedBoostType == boostType)
        {
            _boostActive = false;
            UpdateCounterText();
        }
    }
    
    void OnBoostModified(Boost.BoostType modifiedBoostType)
    {
        if (modifiedBoostType == boostType)
        {
            UpdateCounterText();
        }
    }

	void OnClick()
	{
        // Clicks count only when the board is ready to shoot. With an empty inventory, the
        // purchase flow opens and activation happens in its success callback. Otherwise an
        // inactive boost that can activate is activated; in any other case it is deactivated, but
        // only outside a tutorial and only if the boost allows it.
        if (Managers.boardManager.state == BoardManager.State.ReadyToShoot) 
		{
            bool boostCanActivate = _boost.CanActivate();
            if (BoostManager.GetBoostInventoryCount(boostType) <= 0 && !_boostActive && boostCanActivate)
            {
                _boostManager.GetMoreBoosts(boostType, "IN_SESSION", () =>
                {
                    _boostManager.ActivateBoost(boostType);
                    _boostActive = true;
                }, null, null, null);
            }
            else if (!_boostActive && boostCanActivate)
            {
				_boostManager.ActivateBoost(boostType);
                _boostActive = true;
			}
            else if (!_inTutorial && _boost.CanDeactivate())
            {
				_boostManager.DeactivateBoost(boostType);
                _boostActive = false;
            }
		}  
	}

    /// <summary>
    /// Shows the raw inventory count, for example 0 after the last boost is used; Commit makes the
    /// text mesh rebuild with the new text.
    /// </summary>
    private void UpdateCounterText()
    {
        int amount = BoostManager.GetBoostInventoryCount(boostType);
        counterText.text = amount.ToString();
        counterText.Commit();
    }

    /// <summary>
    /// Waits for the first ready-to-shoot state, starts the intro tutorial once, then unsubscribes.
    /// </summary>
    private void StartBoostTutorial(BoardManager.State currentState)
    {
        if (currentState == BoardManager.State.ReadyToShoot)
        {
            _tutorialHandler.StartTutorial(_boost.tutorialName);
            Managers.boardManager.OnStateChanged -= StartBoostTutorial;
            _inTutorial = true;
        }
    }

    private void StartBoostReminder(BoardManager.State currentState)
    {
        if (currentState == BoardManager.State.ReadyToShoot)
        {
            _tutorialHandler.StartTutorial(_boost.reminderTutorialName);
            Managers.boardManager.OnStateChanged -= StartBoostReminder;
        }
    }
    /// <summary>
    /// Runs on every shot setup, so activation and the tutorial lock last for a single shot.
    /// </summary>
    private void ResetFlags()
    {
        _boostActive = false;
        _inTutorial = false;
    }

}
