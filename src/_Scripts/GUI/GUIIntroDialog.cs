/*
 * Runs the dialog shown before a level starts. Start fills in the stars, the level name, the
 * objectives and their icon, the master choice, the boost slots, a hidden life UI, a boost
 * tutorial and an optional reward-video button. The next and previous buttons cycle through the
 * playable masters. Each switch puts the shooter character back on the cannon and then moves it
 * onto the dialog's placeholder once a draw order is available. Each IntroDialogBoost slot holds
 * one boost type and its selection. Play activates the selected boosts, destroys the dialog and
 * raises OnPlay; Close does the same without boosts and raises OnClose. OnDestroy removes the
 * boost and ad handlers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GUIIntroDialog : MonoBehaviour
{
	// Events
	public event System.Action OnPlay;
	public event System.Action OnClose;
	
	// Inspector
	public GameObject characterPlaceholder;
	public CharacterAnimation.State characterState = CharacterAnimation.State.ShooterIdleVariation;
	public GameObject nextMasterButton;
	public GameObject previousMasterButton;
	public GameObject stageRemixMasterIcon;
	
	// Star dialog
	public GameObject[] filledStars;
	
	// Level name and objectives
	public UILabel levelNameText;
	
	public UI2DSprite objectiveIconPlaceholder;
	
	public UILabel[] objectivesText;
	
	
	// Boosts
	public Boost.BoostType[] selectableBoostTypes;
	public List<IntroDialogBoost> introDialogBoosts;
	public GameObject pyroBallBadge;

	// Hide some UI elements
	public bool hasMaster = true;
	public bool hasBoosts = true;	
	
	// Lifeui
	public GameObject lifeUIPrefab;
	public Vector3 lifeUIPosition;

	// Ads
	public GameObject adsButtonPrefab;
	public GameObject adsConfirmationPrefab;
	/// <summary>
	/// Created only when Start shows the ad button; the reward handler and OnDestroy both use it.
	/// </summary>
	private AdsPopUpButton adsButton;
	/// <summary>
	/// The reward picked in Start. It selects the grant, the confirmation text and the metric label
	/// when the video result arrives.
	/// </summary>
	private AdsPopUpButton.RVRewardType adsRewardType;
	
	// Depth handling
	public UIWidget[] targetWidgets;

	// Master
	private List<MasterPowersManager.MasterPowerID> _availableMasterPowerIDs;
	/// <summary>
	/// Index into _availableMasterPowerIDs. IndexOf returns -1 when the starting master is not in
	/// the list, and the next button then wraps it to 0.
	/// </summary>
	private int _currentMasterPowerIndex;
	private Vector3 _originalCharacterPos = Vector3.zero;
	private Vector3 _originalCharacterScale;
	private Transform _originalCharacterParent;
	/// <summary>
	/// Set for stage remix levels. SetupMaster then leaves the character where it is.
	/// </summary>
	private bool _showStageRemixDialog;
	private StageRemixParameters _stageRemixParams;
	
	#region Unity methods
	// Use this for initialization
	private void Start()
	{
		// Subscribe to reward video result updates.
		SharedManagers.adsMediatorManager.OnRewardVideoResultChanged += OnRewardVideoResultChanged;

		// Setup stars.
		int maxStars = PersistedDataManager.instance.GetLevelMaxStars(Application.loadedLevelName);
		for (int i = 0; i < maxStars; i++)
		{
			// filledStars must hold at least maxStars entries. Only the first maxStars stars are
			// switched on, and the rest keep their scene state.
			filledStars[i].SetActive(true);
		}
		
		// Populate levelNameText with current level number.
		int currentLevel = SharedManagers.levelManager.GetCurrentLevelNumber();

		LocalizationManager localizationManager = SharedManagers.localizationManager;

		string levelName = localizationManager.GetLocalizedString(Managers.boardManager.GetLevelNameStringID(), null);
		if (currentLevel >= 0)
		{
			var tokens = new Dictionary<string, string>();
			tokens["{LEVEL_NAME}"] = levelName;
			// The stored level number is zero-based, so level 0 is shown as "1".
			tokens["{LEVEL_NUMBER}"] = (currentLevel + 1).ToString();
			levelNameText.text = localizationManager.GetLocalizedString("UIIntroLevelName", tokens);
		}
		else
		{
			levelNameText.text = levelName;
		}

		// Setup objectives.
		SetupObjectives(objectivesText);

		// Objective icon.		
		Sprite icon = Managers.objectivesManager.GetObjectiveIconForDisplay();
		if (icon != null)
		{
			objectiveIconPlaceholder.sprite2D = icon;
			Rect iconRect = icon.textureRect;
			// The placeholder keeps its longer side. For example, a 200x100 icon gives an aspect
			// of 2, so with width 80 the height becomes 80 / 2 = 40. A 100x200 icon gives 0.5, so
			// with height 80 the width becomes 40.
			objectiveIconPlaceholder.aspectRatio = iconRect.width / iconRect.height;
			if(iconRect.width > iconRect.height)
			{
				objectiveIconPlaceholder.SetDimensions(objectiveIconPlaceholder.width, 
				                                       (int)(objectiveIconPlaceholder.width / objectiveIconPlaceholder.aspectRatio));
			}
			else
			{
				objectiveIconPlaceholder.SetDimensions((int)(objectiveIconPlaceholder.height * objectiveIconPlaceholder.aspectRatio), 
				                                       objectiveIconPlaceholder.height);
			}
		}
		
		// Setup master.
		if (hasMaster)
		{
			LevelManager levelManager = SharedManagers.levelManager;
			bool levelCompleted = levelManager.HasCompletedLevel(Application.loadedLevelName);
			MasterPowersManager masterManager = Managers.masterPowersManager;
			_availableMasterPowerIDs = masterManager.GetPlayableMasterPowerIDs();

			MasterPowersManager.MasterPowerID currentMasterID = masterManager.defaultMasterPowerID;
			stageRemixMasterIcon.SetActive(false);
			_stageRemixParams = Managers.boardManager.stageRemixParams;
			if(_stageRemixParams.isStageRemixLevel)
			{
				// Stage remix levels start with no master, and their remix icon is shown instead.
				currentMasterID = MasterPowersManager.MasterPowerID.NONE;
				stageRemixMasterIcon.SetActive(true);
				_showStageRemixDialog = true;
			}

			_currentMasterPowerIndex = _availableMasterPowerIDs.IndexOf(currentMasterID);
			SetupMaster(currentMasterID);

			// Switching is offered only on a completed, non-remix level with more than one
			// playable master.
			bool showSwitchMasterButton = !_stageRemixParams.isStageRemixLevel && SharedManagers.levelManager.HasCompletedLevel(Application.loadedLevelName) && _availableMasterPowerIDs.Count > 1;
			if (nextMasterButton != null)
			{
				nextMasterButton.SetActive(showSwitchMasterButton);
			}
			
			if (previousMasterButton != null)
			{
				previousMasterButton.SetActive(showSwitchMasterButton);
			}
		}

		// Setup boosts.
		if (hasBoosts)
		{
			BoostManager boostManager = SharedManagers.boostManager;
			int typeCount = selectableBoostTypes.Length;
			int boostCount = introDialogBoosts.Count;
			int j = 0;
			// Walks the types in inspector order and fills the slots with only those that can be
			// activated. For example, types [A, B, C] with B unavailable and three slots give A,
			// C, Unknown, because the while loop below fills the remaining slots with Unknown.
			for (int i = 0; i < typeCount && j < boostCount; i++)
			{
				Boost.BoostType boostType = selectableBoostTypes[i];
				if (boostManager.CanActivateBoost(boostType))
				{
					introDialogBoosts[j++].SetupBoostButton(boostType);
				}
			}
			while (j < boostCount)
			{
				introDialogBoosts[j++].SetupBoostButton(Boost.BoostType.Unknown);
			}
			// Subscribed only when boosts are shown, but OnDestroy removes it in every case.
			boostManager.OnBoostInventoryChanged += OnBoostInventoryChanged;
		}

		// Sound.
		Managers.soundManager.IntroDialogOpen();

		// Life UI.
		GameObject lifeUI = (GameObject)Instantiate(lifeUIPrefab);
		lifeUI.transform.parent = gameObject.transform;
		lifeUI.transform.localPosition = lifeUIPosition;
		lifeUI.transform.localScale = new Vector3(1, 1, 1);
		// The life UI is parented at lifeUIPosition with unit scale and starts hidden.
		lifeUI.SetActive(false);

		if(hasBoosts)
		{
			// Boost tutorial.
			CheckForBoostTutorial();
		}

		if (hasMaster)
		{
			// Load characters.
			StartCoroutine(LoadAvailableMasterAnimationsCoroutine());
		}

		// Ads
		AdsMissionControl ads = SharedManagers.adsMissionControl;
		// The no-video metric is sent only when one of these three checks fails. If ShouldShowAds
		// refuses, no button is created and no metric is sent.
		if (adsButtonPrefab != null 
			&& SharedManagers.adsMediatorManager.CanShowRewardVideo(MediatorType.Auto)
			&& NetworkHelper.CheckForActiveNetworkConnection(gameObject, false))
		{
			if (ads.ShouldShowAds(AdsMissionControl.AdsServingLocation.PreLevelStart))
			{
				GameObject adsButtonGO = (GameObject)Instantiate(adsButtonPrefab);
				adsButton = adsButtonGO.GetComponent<AdsPopUpButton>();
				// Maps the ad system's reward type to the button's own enum.
				switch(ads.GetRandomRewardType())
				{
					case AdsMissionControl.AdsRewardType.ExtraBalls:
						adsRewardType = AdsPopUpButton.RVRewardType.ExtraBalls;
						break;
					case AdsMissionControl.AdsRewardType.ExtraGreenPegs:
						adsRewardType = AdsPopUpButton.RVRewardType.ExtraGreenPegs;
						break;
					case AdsMissionControl.AdsRewardType.RingOfFire:
						adsRewardType = AdsPopUpButton.RVRewardType.RingOfFire;
						break;
					case AdsMissionControl.AdsRewardType.SuperGuide:
						adsRewardType = AdsPopUpButton.RVRewardType.SuperGuide;
						break;
				}
				adsButton.Show(adsRewardType, "ADS_PLAY_FOR_REWARD");
			}
		}
		else
		{
			MetricsManager.SendPELBERIXCustomEvents(
				"YOUR_APP_ID",
				"pre_game",
				"no_video_available",
				string.Empty,
				string.Empty,
				string.Empty,
				string.Empty,
				false);
		}
	}

	/// <summary>
	/// A credit of 0 or more counts as a watched video.
	/// </summary>
	public void OnRewardVideoResultChanged(MediatorType type, int credit)
	{
		// Was the video successfully watched?
		if(credit >= 0)
		{
			// Disable the button.
			adsButton.Enable(false);

			// Grant the reward.
			string rewardLocID = string.Empty;
			switch (adsRewardType)
			{
				case AdsPopUpButton.RVRewardType.ExtraBalls:
					// Grant an extra ball.
					BoardManager boardManager = Managers.boardManager;
					// The board's ball count and the shooter's remaining balls are each raised by
					// one.
					boardManager.AlterBallCount(1);
					Shooter shooter = Managers.objectRegistry.primaryShooter;
					for (int i = 0; i < 1; i++)
					{
	            		shooter.IncrementRemainingBalls();
					}
					rewardLocID = "ADS_EXTRA_BALLS";
					
					MetricsManager.SendPELBERIXCustomEvents(
						"YOUR_APP_ID",
						"pre_game",
						"video_available",
						"click_watch",
						type.ToString(),
						"complete",
						"plus_3_balls",
						false);
					break;
				case AdsPopUpButton.RVRewardType.ExtraGreenPegs:
					// 1-time activation for extra green pegs.
                    SharedManagers.boostManager.GrantBoosts(Boost.BoostType.ExtraGreenPegs, 1, null, false, true);
                    rewardLocID = "ADS_EXTRA_GREEN_PEGS";
					
					MetricsManager.SendPELBERIXCustomEvents(
						"YOUR_APP_ID",
						"pre_game",
						"video_available",
						"click_watch",
						type.ToString(),
						"complete",
						"green_peg",
						false);
					break;
				case AdsPopUpButton.RVRewardType.SuperGuide:
					// 1-time activation of super guide.
					SharedManagers.boostManager.GrantBoosts(Boost.BoostType.SuperGuide, 1, null, false, true);
                    rewardLocID = "ADS_SUPER_GUIDE";
					
					MetricsManager.SendPELBERIXCustomEvents(
						"YOUR_APP_ID",
						"pre_game",
						"video_available",
						"click_watch",
						type.ToString(),
						"complete",
						"super_guide",
						false);
					break;
				case AdsPopUpButton.RVRewardType.RingOfFire:
					// 1-time activation for ring of fire.
					SharedManagers.boostManager.GrantBoosts(Boost.BoostType.RingOfFire, 1, null, false, true);
					rewardLocID = "ADS_RING_OF_FIRE";
					
					MetricsManager.SendPELBERIXCustomEvents(
						"YOUR_APP_ID",
						"pre_game",
						"video_available",
						"click_watch",
						type.ToString(),
						"complete",
						"ring_of_fire",
						false);
					break;
			}

			// Show a confirmation message.

			// Create the callback for the confimration.
			System.Action confirmationCallback = () =>
			{
				// Reenable the button.
				adsButton.Enable(true);
				if(!SharedManagers.adsMediatorManager.CanShowRewardVideo(MediatorType.Auto)
				   || !NetworkHelper.CheckForActiveNetworkConnection(gameObject, false)
				   || !SharedManagers.adsMissionControl.ShouldShowAds(AdsMissionControl.AdsServingLocation.PreLevelStart))
				{
					adsButton.Hide(string.Empty);
				}				
			};

			// Instantiate the confirmation prefab.
			GameObject confirmationGO = (GameObject)Instantiate(adsConfirmationPrefab);
			AdsConfirmation confirmation = confirmationGO.GetComponent<AdsConfirmation>();

			// Show the confirmation.
			confirmation.Show(adsRewardType, rewardLocID, confirmationCallback);
		}
		else
		{
			// Reenable the button.
			adsButton.Enable(true);

			switch(adsRewardType)
			{
				case AdsPopUpButton.RVRewardType.ExtraBalls:
					// Skipped or failed prior.
					MetricsManager.SendPELBERIXCustomEvents(
						"YOUR_APP_ID",
						"pre_game",
						"video_available",
						"cancel",
						type.ToString(),
						"fail",
						"plus_3_balls",
						false);
					break;
				case AdsPopUpButton.RVRewardType.ExtraGreenPegs:
					MetricsManager.SendPELBERIXCustomEvents(
						"YOUR_APP_ID",
						"pre_game",
						"video_available",
						"cancel",
						type.ToString(),
						"fail",
						"green_peg",
						false);
					break;
				case AdsPopUpButton.RVRewardType.SuperGuide:
					MetricsManager.SendPELBERIXCustomEvents(
						"YOUR_APP_ID",
						"pre_game",
						"video_available",
						"cancel",
						type.ToString(),
						"fail",
						"super_guide",
						false);
					break;
				case AdsPopUpButton.RVRewardType.RingOfFire:
					MetricsManager.SendPELBERIXCustomEvents(
						"YOUR_APP_ID",
						"pre_game",
						"video_available",
						"cancel",
						type.ToString(),
						"fail",
						"ring_of_fire",
						false);
					break;
			}
		}
	}

	private IEnumerator LoadAvailableMasterAnimationsCoroutine()
	{
		int availableMasterPowers = _availableMasterPowerIDs.Count;
		ShooterCharacter character = Managers.objectRegistry.primaryShooter.character;
		for (int i = 0; i < availableMasterPowers; ++i)
		{
			// The wait comes before each load, the first one included, so loading n masters takes
			// at least n × 0.2 seconds.
			yield return new WaitForSeconds(0.2f);	// Prevent loading animations simultaneously
			var anim = character.GetOrCreateCachedCharacter(Managers.masterPowersManager.GetMasterPower(_availableMasterPowerIDs[i]));
		}
	}

	#region Boosts
	private void CheckForBoostTutorial()
	{
		// The tutorial is offered only on the first attempt at a level, and only when a
		// TutorialHandler sits on this object.
		if (!SharedManagers.levelManager.IsFirstAttemptAtCurrentLevel())
		{
			return;
		}
		
		TutorialHandler tutorialHandler = GetComponent<TutorialHandler>();
		if (tutorialHandler == null)
		{
			return;
		}

		// Check to see if this boost has an associated tutorial.
		string currentLevelName = Application.loadedLevelName;
		Boost[] boosts = SharedManagers.boostManager.boosts;
		int boostCount = boosts.Length;
		Boost.BoostType tutorialBoostType = Boost.BoostType.Unknown;
		for (int i = 0; i < boostCount; i++)
		{
			Boost boost = boosts[i];
			// The first boost unlocked at this level that has a tutorial name wins; only one
			// tutorial starts.
			if (boost != null && boost.unlockedAtLevel == currentLevelName && !string.IsNullOrEmpty(boost.tutorialName))
			{
				tutorialBoostType = boost.boostType;
				tutorialHandler.StartTutorial(boost.tutorialName);
				break;
			}
		}

		// If we have a tutorial boost, make sure its on the first slot.
		bool hasTutorialBoost = false;

		// Check if there is a tutorial boost.
		int buttonCount = introDialogBoosts.Count;
		for (int i = 0; i < buttonCount; i++)
		{
			IntroDialogBoost button = introDialogBoosts[i];
			// This check can be true for Unknown, but the condition below excludes Unknown.
			hasTutorialBoost |= (button.boostType == tutorialBoostType);
		}

		// NOTE: Only supports one broadcast tutorial per level.
		if (tutorialBoostType != Boost.BoostType.Unknown && hasTutorialBoost)
		{
			for (int i = 0; i < buttonCount; i++)
			{
				IntroDialogBoost button = introDialogBoosts[i];
				if (button.boostType != tutorialBoostType)
				{
					// Hides the unlocked buttons of every slot not holding the tutorial boost, so
					// the player can only pick that boost.
					introDialogBoosts[i].unlockedButton.gameObject.SetActive(false);
				}
			}
		}			
	}
	#endregion

	#region Masters
	public void OnNextMasterButtonClick()
	{
		// Wraps forward, for example from index 2 of 3 back to 0.
		_currentMasterPowerIndex = (_currentMasterPowerIndex + 1) % _availableMasterPowerIDs.Count;
		SetupMaster(_availableMasterPowerIDs[_currentMasterPowerIndex]);
	}	
	
	public void OnPrevMasterButtonClick()
	{
		// Wraps backward, from 0 to Count - 1.
		_currentMasterPowerIndex--;
		if (_currentMasterPowerIndex < 0)
		{
			_currentMasterPowerIndex = _availableMasterPowerIDs.Count - 1;
		}
		SetupMaster(_availableMasterPowerIDs[_currentMasterPowerIndex]);
	}

	#endregion
	
	private void OnDestroy()
	{
		// Removed even when hasBoosts was false; removing a handler that was never added has no
		// effect.
		SharedManagers.boostManager.OnBoostInventoryChanged -= OnBoostInventoryChanged;
		SharedManagers.adsMediatorManager.OnRewardVideoResultChanged -= OnRewardVideoResultChanged;
		
		if (adsButton != null)
		{
			// Hides the ad button as the dialog goes away.
			adsButton.Hide(string.Empty);
		}
	}

	#endregion

	private void OnBoostInventoryChanged(Boost.BoostType boostType)
	{
		int boostButtonCount = introDialogBoosts.Count;
		for (int i = 0; i < boostButtonCount; ++i)
		{
			IntroDialogBoost introDialogBoost = introDialogBoosts[i];
			// Only the first slot holding the changed type is refreshed.
			if (introDialogBoost.boostType == boostType)
			{
				introDialogBoost.UpdateBoostButton();
				break;
			}
		}

		if (pyroBallBadge != null)
		{
			pyroBallBadge.SetActive(SharedManagers.boostManager.ShouldForcePyroBall());
		}
	}

	private bool CanMoveCharacter()
	{
		UIPanel panel = gameObject.GetComponent<UIPanel>();
		// MoveCharacterToFront needs a draw order of 0 or more, and this is the condition it waits
		// on.
		return DialogManager.GetDrawOrder(panel, targetWidgets) > -1;
	}

	#region Button click
	public void OnBoostButton1Toggle()
	{
		// The three toggle handlers assume at least three slots exist.
		introDialogBoosts[0].ToggleBoostEnabled();
	}
	
	public void OnBoostButton2Toggle()
	{
		introDialogBoosts[1].ToggleBoostEnabled();
	}
	
	public void OnBoostButton3Toggle()
	{
		introDialogBoosts[2].ToggleBoostEnabled();
	}

	public void OnPlayButtonRelease()
	{
		if (hasMaster)
		{
			// The character is returned to its cannon before the dialog is destroyed; otherwise it
			// would stay under the placeholder.
			RestoreCharacterToCannon();
		}

		if(hasBoosts)
		{
			// Activate selected boosts
			int boostButtonCount = introDialogBoosts.Count;
			for (int i = 0; i < boostButtonCount; i++)
			{
				IntroDialogBoost b = introDialogBoosts[i];
				if (b.IsBoostEnabled())
				{
					SharedManagers.boostManager.ActivateBoost(b.boostType);
				}
			}
		}

		// Dismiss the GUI and start the level.
		Destroy(gameObject);
		OnPlay();
	}

	public void OnCloseButtonRelease()
	{
		if (hasMaster)
		{
			RestoreCharacterToCannon();
		}

		// Dismiss the GUI without starting the level.
		Destroy(gameObject);
		if (OnClose != null)
			OnClose();
	}
	#endregion

	#region Load from script
	public static void SetupObjectives(UILabel[] objectivesText)
	{	
		ObjectivesManager om = Managers.objectivesManager;
		// The points objective goes into the first label and the level objective into the second.
		string[] textArray = new string[2] { om.GetPointsObjectiveDescription(), om.GetObjectiveDescriptionForDisplay() };
		
		SetObjectiveText(textArray, objectivesText);
	}
	#endregion
	
	private void SetupMaster(MasterPowersManager.MasterPowerID masterPowerID)
	{
		// Reset character to original position
		RestoreCharacterToCannon();

		// Set current master and load character
		MasterPower masterPower = Managers.masterPowersManager.SetCurrentMaster(masterPowerID, false);

		if(_showStageRemixDialog)
		{
			//do not need to change character
			return;
		}

		// Put character on top of dialog (use invoke)
		this.InvokeWhenConditionIsTrue(MoveCharacterToFront, CanMoveCharacter);
	}
		
	private void MoveCharacterToFront()
	{
		if (hasMaster)
		{
			UIPanel panel = gameObject.GetComponent<UIPanel>();
			int drawOrder = DialogManager.GetDrawOrder(panel, targetWidgets);
	
			// Bring character to front
			CharacterAnimation characterAnim = Managers.objectRegistry.primaryShooter.character.GetCharacterAnimation();
			if (characterAnim != null)
			{
				// Places the character just above the widget draw order, for example 3000 + 2 + 1
				// = 3003.
				characterAnim.SetRenderQueue(panel.startingRenderQueue + drawOrder + 1); // Inside the boosts panel
				
				// Change parent of character
				Transform charTransform = characterAnim.transform.parent.transform;
				_originalCharacterPos = charTransform.localPosition;
				_originalCharacterScale = charTransform.localScale;
				_originalCharacterParent = charTransform.parent;
				charTransform.parent = characterPlaceholder.transform;
				charTransform.localPosition = Vector3.zero;
                // Assigning parent keeps the world transform, which changes the local scale, so
                // the saved local scale is written back.
                charTransform.localScale = _originalCharacterScale;
			}
		}
	}
	
	public static void SetObjectiveText(string[] text, UILabel[] objectivesText)
	{
		// Writes only as many labels as there are strings. For example, two strings and three
		// labels leave the third label unchanged.
		int objectivesTextLength = Mathf.Min(text.Length, objectivesText.Length);
		for (int i = 0; i < objectivesTextLength; i++)
		{
			objectivesText[i].text = text[i];
		}
	}

	private void RestoreCharacterToCannon()
	{
		// Restore original depth and parent.
		CharacterAnimation characterAnim = Managers.objectRegistry.primaryShooter.character.GetCharacterAnimation();
		// Acts only while the character is under the placeholder, so calling it again, or before
		// any move, does nothing.
		if (characterAnim != null && characterAnim.transform.parent.parent == characterPlaceholder.transform)
		{
			// The render queue set by MoveCharacterToFront is replaced with -1.
			characterAnim.SetRenderQueue(-1); 
			Transform charTransform = characterAnim.transform.parent.transform;
			charTransform.parent = _originalCharacterParent;
            charTransform.localScale = _originalCharacterScale;
			charTransform.localPosition = _originalCharacterPos;
		}
	}	
}

/// <summary>
/// State for one boost slot: the boost type it holds, whether the player has selected it, and the
/// widgets that show this.
/// </summary>
[System.Serializable]
public class IntroDialogBoost
{
	public UIButton unlockedButton;
	public UIButton lockedButton;
	public UILabel counterText;
	public GameObject counter;
	public GameObject check;
	public GameObject buyIcon;
	public UISprite iconSprite;

	private Boost.BoostType _boostType;
	private bool _isBoostEnabled = false;

	public Boost.BoostType boostType { get { return _boostType; } }
	
	public bool IsBoostEnabled()
	{
		return _isBoostEnabled;
	}
	
	public void SetupBoostButton(Boost.BoostType newBoostType)
	{
		_boostType = newBoostType;
		BoostManager boostManager = SharedManagers.boostManager;
		// A slot is usable only for a known, unlocked, activatable type. Every other slot shows
		// the locked button, which is always disabled.
		bool boostNeedsToActivate = _boostType != Boost.BoostType.Unknown && boostManager.IsBoostUnlocked(_boostType) && boostManager.CanActivateBoost(_boostType);
		unlockedButton.gameObject.SetActive(boostNeedsToActivate);
		counter.SetActive(boostNeedsToActivate);
		buyIcon.SetActive(boostNeedsToActivate);
		lockedButton.gameObject.SetActive(!boostNeedsToActivate);
		lockedButton.isEnabled = false;
		
		if (boostNeedsToActivate)
		{
			// Relies on boosts being indexed by the BoostType value.
			Boost boost = boostManager.boosts[(int)_boostType];
			iconSprite.spriteName = boost.iconSpriteName;
			iconSprite.atlas = boost.iconSpriteAtlas;
			UpdateBoostButton();
		}
	}
	
	public void UpdateBoostButton()
	{
		int boostLeft = BoostManager.GetBoostInventoryCount(_boostType);
		counterText.text = boostLeft.ToString();
		// With zero boosts left the buy icon replaces the counter, and the check mark follows the
		// selection.
		bool hasBoosts = (boostLeft > 0);
		counter.SetActive(hasBoosts);
		buyIcon.SetActive(!hasBoosts);
		check.SetActive(_isBoostEnabled);
	}
	
	public void ToggleBoostEnabled()
	{
		// Turning the selection off always succeeds. Turning it on is undone below if the boost
		// can't be activated or none are owned.
		_isBoostEnabled = !_isBoostEnabled;
		if (_isBoostEnabled)
		{
			BoostManager boostManager = SharedManagers.boostManager;
			if(!boostManager.CanActivateBoost(_boostType))
			{
				// Disable boost if not a valid boost or no masters.
				_isBoostEnabled = false;
			}
			else
			{
				if(BoostManager.GetBoostInventoryCount(_boostType) <= 0)
				{
					// Disable boost.
					_isBoostEnabled = false;
	
					// Display the boost purchase screen.
                    boostManager.GetMoreBoosts(_boostType,
                        "PRE_SESSION",
                        () =>
                        {
                            _isBoostEnabled = true;
                            UpdateBoostButton();
                        },
                        () =>
                        {
                            UpdateBoostButton();
                        },
                        () =>
                        {
                            UpdateBoostButton();
                        },
                        () =>
                        {
                            UpdateBoostButton();
                        },
                        false,
                        false);
                }
            }
		}
		// Refreshes at once for every outcome; the purchase callbacks refresh again later.
		UpdateBoostButton();
	}
}
