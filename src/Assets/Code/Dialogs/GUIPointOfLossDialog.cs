/*
 * Runs the dialog shown when a level is lost mid-play. It offers a boost purchase, a rewarded
 * video or ending the game. Activate chooses the coin or money buy button and subscribes to
 * reward-video results and boost inventory changes. It also registers with the A/B test manager,
 * fills the header and icons for the loss type and may spawn an ads button. A purchase goes from
 * OnAddBallsClicked to the caller's accept callback and then to one of the Result methods, which
 * replace the dialog body with a status line. OnDestroy undoes the subscriptions and registration
 * that Activate made.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GUIPointOfLossDialog : MonoBehaviour, ABTestable
{
    /// <summary>
    /// Key looked up by ApplyABTestVariables; its value, when present, overwrites _warningEnabled,
    /// which decides whether ending a series level first shows the warning dialog.
    /// </summary>
    private const string ABTestVariableBossBattlePOLWarning = "boss_battle_pol_warning";

    /// <summary>
    /// Selects the header, the boost and whether a reward video is offered; only OutOfBalls and
    /// TimeBomb can spawn an ads button.
    /// </summary>
    public enum LossType
    {
        OutOfBalls,
        TimeBomb,
        EggDropped
    }

    // AB Test Variables
    private bool _warningEnabled = true;
    // End AB Tests

    private const string OutOfBallsStringID = "OutOfBallsStringID";
    /// <summary>
    /// Localized format string that receives boardManager.pointOfLossAddBalls as its single
    /// argument.
    /// </summary>
    private const string AddBallsStringFormatID = "AddBallsStringFormatID";

    private const string TimeBombExplodedString = "TimeBombExploded";
    private const string ResetTimeBombsString = "ResetTimeBombs";

    private const string EggDroppedString = "EggDropped";
    private const string UseEggNetString = "UseEggNet";

    /// <summary>
    /// The purchase status keys are localization IDs; ShowResultText resolves them before display.
    /// </summary>
    private const string PurchasingText = "PurchaseInProgress";
    private const string PurchaseSucceededText = "PurchaseSucceeded";
    private const string PurchaseFailedText = "PurchaseFailed";
    private const string PurchaseCanceledText = "PurchaseCanceled";
    private const string PurchaseDeferredText = "PurchaseDeferredText";
    /// <summary>
    /// Used by ResultSuccess when purchased is false, so the player sees that balls came from
    /// inventory rather than a new purchase.
    /// </summary>
    private const string BallsAddedFromInventoryText = "BallsAddedStringID";

    public GameObject adsButtonPrefab;
    public GameObject adsConfirmationPrefab;

    /// <summary>
    /// Created at most once per dialog, because Activate only instantiates it while this is null.
    /// It is read by the reward-video handler and hidden in OnDestroy because it is a separate
    /// object.
    /// </summary>
    private AdsPopUpButton adsButton;
    /// <summary>
    /// Set together with adsButton, and later chooses which reward the confirmation popup grants
    /// and which metrics label is sent.
    /// </summary>
    private AdsPopUpButton.RVRewardType adsRewardType;

    public UILabel headerText;
    public UILabel objectiveText;

    public UnityEngine.GameObject endGameButton;
    public UISprite primaryBoostIcon;
    public UI2DSprite objectiveIconPlaceholder;
    public UILabel boostCounterText;
    public UnityEngine.GameObject boostCounterBg;
    public UILabel resultText;
    public UnityEngine.GameObject retryButton;

    /// <summary>
    /// Points at whichever buy button Activate turned on; ShowResultText hides it, so Activate must
    /// have run before any result is shown.
    /// </summary>
    private GameObject buyButtonContainer;
    public UnityEngine.GameObject coinBuyButton;
    public UnityEngine.GameObject moneyBuyButton;
    public UILabel coinAmount;

    public UnityEngine.GameObject okButton;

    // Bonus Items
    public UnityEngine.GameObject bonusArea;
    public UnityEngine.GameObject closeButton;

    public UnityEngine.GameObject singleBonusItemRoot;
    public UISprite singleBonusItemSprite;
    public UILabel singleBonusItemText;

    public UnityEngine.GameObject multiBonusItemRoot;
    public UISprite[] multiBonusItemSprites;
    public UILabel[] multiBonusItemTexts;

    // Life UI Prefab/Pos
    public GameObject lifeUIPrefab;
    public Vector3 lifeUIPosition;

    /// <summary>
    /// True only while a money purchase is in flight. ResultError, ResultCancel and ResultDefer
    /// clear it, but ResultSuccess does not. While it is true the end-game button closes the dialog
    /// only after a success.
    /// </summary>
    private bool _blockingCloseDuringPurchase = false;

    /// <summary>
    /// Both callbacks come from Activate; the accept one runs on every buy click and the decline
    /// one only through EndTheGame.
    /// </summary>
    private System.Action _acceptUpsellCallback;
    private System.Action _declineUpsellCallback;

    /// <summary>
    /// Optional; when null, ending a series level skips the warning and ends at once.
    /// </summary>
    public GameObject warningDialogPrefab;

    // Buy Button Text Manager for ABTest EAD-3786
    public BuyButtonTextWrangler buyButtonTextManager;

    /// <summary>
    /// When game-data tunables are enabled, a per-level boss battle setting replaces the default
    /// _warningEnabled. A null result means the level has no setting and the current value stays.
    /// </summary>
    void Start()
    {
        if (GameDataTunables.IsGameDataTunablesEnabled())
        {
            bool? isBossBattleWarningEnabled = null;
            GameDataTunables.IsBossBattleWarningEnabled(Managers.boardManager.levelDescriptiveName, out isBossBattleWarningEnabled);

            // changed default warning setting only on above condition
            if (isBossBattleWarningEnabled.HasValue)
            {
                _warningEnabled = isBossBattleWarningEnabled.Value;
            }
        }
    }

    /// <summary>
    /// Must run before the buy or end buttons are used, since it sets buyButtonContainer and both
    /// callbacks; productIdentifier is only used to fill the coin price label.
    /// </summary>
    public void Activate(LossType lossType, System.Action acceptUpsellCallback, System.Action declineUpsellCallback, string productIdentifier)
    {
        TransactionDecider transactionDecider = SharedManagers.transactionDecider;
        IACCatalogManager catalogManager = SharedManagers.catalogManager;

        // Coins are used only when the decider prefers them and the catalog allows coin prices on
        // buttons; either condition failing falls back to the money button.
        bool preferCoins = transactionDecider.PreferCoins() && catalogManager.showCoinPriceOnButtons;

        // Both buttons are hidden first, so exactly one is active when the branch below finishes.
        coinBuyButton.SetActive(false);
        moneyBuyButton.SetActive(false);

        if (preferCoins)
        {
            buyButtonContainer = coinBuyButton;
            coinBuyButton.SetActive(preferCoins);

            IACProduct product = catalogManager.GetProduct(productIdentifier);
            // An unknown product leaves the coin label with whatever text it already had.
            if (product != null)
            {
                // The price is cast to int, so a fractional price such as 49.5 is shown as 49.
                coinAmount.text = ((int)product.GetPrice(true, product.IsOnSale())).ToString();
            }
        }
        else
        {
            buyButtonContainer = moneyBuyButton;
            moneyBuyButton.SetActive(true);
        }

        // For Ads
        SharedManagers.adsMediatorManager.OnRewardVideoResultChanged -= OnRewardVideoResultChanged;
        // Removing before adding keeps a single subscription if Activate runs twice on the same
        // dialog; removing an absent handler is a no-op.
        SharedManagers.adsMediatorManager.OnRewardVideoResultChanged += OnRewardVideoResultChanged;

        // AB Testing
        ABTestManager abTestManager = SharedManagers.abTestManager;
        // Registration lets the manager call ApplyABTestVariables; OnDestroy unregisters it.
        abTestManager.RegisterTestable(this);

        ObjectivesManager om = Managers.objectivesManager;

        objectiveText.text = om.GetObjectiveProgressRemainingText();
        Sprite objectiveIconSprite = om.GetObjectiveIconForDisplay();

        if (objectiveIconSprite != null)
        {
            objectiveIconPlaceholder.sprite2D = objectiveIconSprite;
            Rect spriteRect = objectiveIconSprite.textureRect;

            // The icon keeps its widget size on the longer side and scales the other by the
            // sprite's aspect ratio. For example, a 200x100 sprite gives ratio 2, so a widget 80
            // wide becomes 80x40; a 100x200 sprite in a widget 60 high becomes 30x60.
            objectiveIconPlaceholder.aspectRatio = spriteRect.width / spriteRect.height;
            if (spriteRect.width > spriteRect.height)
            {
                objectiveIconPlaceholder.SetDimensions(objectiveIconPlaceholder.width, (int)(objectiveIconPlaceholder.width / objectiveIconPlaceholder.aspectRatio));
            }
            else
            {
                objectiveIconPlaceholder.SetDimensions((int)(objectiveIconPlaceholder.height * objectiveIconPlaceholder.aspectRatio), objectiveIconPlaceholder.height);
            }
        }

        _acceptUpsellCallback = acceptUpsellCallback;
        _declineUpsellCallback = declineUpsellCallback;

        // Matched by the removal in OnDestroy.
        SharedManagers.boostManager.OnBoostInventoryChanged += UpdateBoostCounter;

        string headerString = null;
        string descriptionString = null;
        // If lossType matches no case, boostType stays Unknown and that value still indexes the
        // boost table below.
        Boost.BoostType boostType = Boost.BoostType.Unknown;
        AdsMissionControl adsMissionControl = SharedManagers.adsMissionControl;
        switch (lossType)
        {
            case LossType.OutOfBalls:
                headerString = SharedManagers.localizationManager.GetLocalizedString(OutOfBallsStringID);
                string ball = SharedManagers.localizationManager.GetLocalizedString(AddBallsStringFormatID);
                descriptionString = string.Format(ball, Managers.boardManager.pointOfLossAddBalls);
                // Only the out-of-balls path enables the extra-ball boost in persisted data before
                // the offer is shown.
                PersistedDataManager.instance.EnableExtraBallBoost();
                boostType = Boost.BoostType.ExtraBallsPointOfLoss;

                // SSA-3886 ads servings
                if (SharedManagers.adsMediatorManager.CanShowRewardVideo(MediatorType.Auto) &&
                    NetworkHelper.CheckForActiveNetworkConnection(gameObject))
                {
                    // The ads button appears only when a reward video can play, a network
                    // connection exists, no button was made yet and ad serving allows this
                    // location.
                    if (adsButton == null && adsMissionControl.ShouldShowAds(AdsMissionControl.AdsServingLocation.PointOfLose))
                    {
                        this.adsRewardType = AdsPopUpButton.RVRewardType.ExtraBalls;
                        GameObject adsButtonObj = (GameObject)Instantiate(adsButtonPrefab);
                        this.adsButton = adsButtonObj.GetComponent<AdsPopUpButton>();
                        this.adsButton.Show(this.adsRewardType, "ADS_EXTRA_BALLS");
                    }
                }
				// SSA-7213: Metrics to get the number of situation when video is not available for the location
                else
                {
                    // Sent when either the video is unavailable or the network check fails. It is
                    // not sent when only the ShouldShowAds check or the existing-button check
                    // blocks the ads button.
                    MetricsManager.SendPELBERIXCustomEvents("2654",
                                                        "point_of_loss",
                                                        "no_video_available",
                                                        string.Empty,
                                                        string.Empty,
                                                        string.Empty,
                                                        string.Empty,
                                                        false);
                }
                break;
            case LossType.TimeBomb:
                headerString = SharedManagers.localizationManager.GetLocalizedString(TimeBombExplodedString);
                descriptionString = SharedManagers.localizationManager.GetLocalizedString(ResetTimeBombsString);
                boostType = Boost.BoostType.TimeBombExtender;

                // SSA-3886 ads servings
                if (SharedManagers.adsMediatorManager.CanShowRewardVideo(MediatorType.Auto) &&
                    NetworkHelper.CheckForActiveNetworkConnection(gameObject))
                {
                    if (adsButton == null && adsMissionControl.ShouldShowAds(AdsMissionControl.AdsServingLocation.PointOfLose))
                    {
                        this.adsRewardType = AdsPopUpButton.RVRewardType.TimeBombExtender;
                        GameObject adsButtonObj = (GameObject)Instantiate(adsButtonPrefab);
                        this.adsButton = adsButtonObj.GetComponent<AdsPopUpButton>();
                        this.adsButton.Show(this.adsRewardType, "ADS_TIME_BOMB_EXTENDER");
                    }
                }
				// SSA-7213: Metrics to get the number of situation when video is not available for the location
                else
                {
                    MetricsManager.SendPELBERIXCustomEvents("2654",
                                                        "point_of_loss",
                                                        "no_video_available",
                                                        string.Empty,
                                                        string.Empty,
                                                        string.Empty,
                                                        string.Empty,
                                                        false);
                }
                break;
            // The egg case never offers a reward video and sends no availability metric.
            case LossType.EggDropped:
                headerString = SharedManagers.localizationManager.GetLocalizedString(EggDroppedString);
                descriptionString = SharedManagers.localizationManager.GetLocalizedString(UseEggNetString);
                boostType = Boost.BoostType.EggNet;
                break;
        }
        // UpdateBoostCounter ignores its argument and only hides the counter background.
        UpdateBoostCounter(boostType);
        this.headerText.text = headerString;

        // Apply correct icon based on the boost type.
        Boost boost = SharedManagers.boostManager.boosts[(int)boostType];
        primaryBoostIcon.atlas = boost.iconSpriteAtlas;
        primaryBoostIcon.spriteName = boost.largeIconSpriteName;

        // The life UI is parented to this dialog at lifeUIPosition with unit scale and then left
        // inactive; this class keeps no reference to it.
        GameObject lifeUIObj = (GameObject)Instantiate(lifeUIPrefab);

        lifeUIObj.transform.parent = this.gameObject.transform;
        lifeUIObj.transform.localPosition = lifeUIPosition;
        lifeUIObj.transform.localScale = new Vector3(1, 1, 1);

        lifeUIObj.SetActive(false);

        // When a bonus area exists, both bonus layouts start hidden until ShowBundleBonusContents
        // turns one on.
        if (bonusArea != null)
        {
            singleBonusItemRoot.SetActive(false);
            multiBonusItemRoot.SetActive(false);
        }
    }

    /// <summary>
    /// Handles every reward-video result while subscribed. A credit of zero or more counts as
    /// completion: the ads button is disabled and a confirmation popup is spawned, whose callback
    /// applies the reward, removes this dialog through pointOfLossPurchaseManager and resumes play.
    /// A negative credit re-enables the button and logs a cancel. Completion metrics are sent when
    /// the popup appears, not when the reward callback runs.
    /// </summary>
    public void OnRewardVideoResultChanged(MediatorType type, int credit)
    {
        if (credit >= 0)
        {
            adsButton.Enable(false);
            switch (adsRewardType)
            {
                case AdsPopUpButton.RVRewardType.ExtraBalls:
                    // Runs from the confirmation popup. It adds one ball to the board count and to
                    // the shooter's remaining balls before resuming, so both counts agree.
                    System.Action extraBallsCallback = () =>
                    {
                        adsButton.Enable(true);

                        BoardManager boardManager = Managers.boardManager;

                        // add 1 balls
                        boardManager.AlterBallCount(1);

                        Shooter shooter = Managers.objectRegistry.primaryShooter;
                        // Runs exactly once, matching the single ball added through AlterBallCount
                        // above.
                        for (int i = 0; i < 1; ++i)
                        {
                            shooter.IncrementRemainingBalls();
                        }

                        Managers.pointOfLossPurchaseManager.DestroyPointOfLossDialog();
                        boardManager.OnPointOfLossResumeGame();
                    };

                    GameObject confirmObj = (GameObject)Instantiate(adsConfirmationPrefab);
                    AdsConfirmation confirmation = confirmObj.GetComponent<AdsConfirmation>();
                    confirmation.Show(AdsPopUpButton.RVRewardType.ExtraBalls, "ADS_EXTRA_BALLS", extraBallsCallback);
                    MetricsManager.SendPELBERIXCustomEvents("2654",
                                                        "point_of_loss",
                                                        "video_available",
                                                        "click_watch",
                                                        type.ToString(),
                                                        "complete",
                                                        "plus_1_ball",
                                                        false);
                    break;
                case AdsPopUpButton.RVRewardType.TimeBombExtender:
                    System.Action timeBombCallback = () =>
                    {
                        adsButton.Enable(true);

                        BoardManager boardManager = Managers.boardManager;

                        // add 2 turns to time bomb
                        Managers.timeBombManager.AddTurnsToBombs(2);
                        // The snapshot is taken after the two turns are added, so it records the
                        // extended bomb counters.
                        boardManager.MakeASnapShot();
                        Managers.pointOfLossPurchaseManager.DestroyPointOfLossDialog();
                        boardManager.OnPointOfLossResumeGame();
                    };
                    GameObject confirmObj2 = (GameObject)Instantiate(adsConfirmationPrefab);
                    AdsConfirmation confirm = confirmObj2.GetComponent<AdsConfirmation>();
                    confirm.Show(AdsPopUpButton.RVRewardType.TimeBombExtender, "ADS_TIME_BOMB", timeBombCallback);
                    MetricsManager.SendPELBERIXCustomEvents("2654",
                                                        "point_of_loss",
                                                        "video_available",
                                                        "click_watch",
                                                        type.ToString(),
                                                        "complete",
                                                        "plus_2_time",
                                                        false);
                    break;
            }
        }
        else
        {
            // Re-enabling lets the player try the video again after a failed or cancelled view.
            adsButton.Enable(true);
            switch (adsRewardType)
            {
                case AdsPopUpButton.RVRewardType.ExtraBalls:
                    MetricsManager.SendPELBERIXCustomEvents("2654",
                                                        "point_of_loss",
                                                        "video_available",
                                                        "cancel",
                                                        type.ToString(),
                                                        "fail",
                                                        "plus_1_ball",
                                                        false);
                    break;
                case AdsPopUpButton.RVRewardType.TimeBombExtender:
                    MetricsManager.SendPELBERIXCustomEvents("2654",
                                                        "point_of_loss",
                                                        "video_available",
                                                        "cancel",
                                                        type.ToString(),
                                                        "fail",
                                                        "plus_2_time",
                                                        false);
                    break;
            }
        }
    }

    /// <summary>
    /// Does nothing when the bundle has no bonus offers or the dialog has no bonus area. Exactly
    /// one offer uses the single layout; any other count, including zero, uses the multi layout.
    /// </summary>
    public void ShowBundleBonusContents(MTXBundle bundle) {
        if ( bundle.bonusOffers != null && bonusArea != null )
        {
            int count = bundle.bonusOffers.Length;

            if (count == 1)
            {
                SetupSingleBonusItem(bundle);
            }
            else
            {
                SetupMultipleBonusItems(bundle, count);
            }
        }
    }

    void SetupSingleBonusItem(MTXBundle bundle) {
        // Only the first offer is read; the single layout has room for one item.
        MTXBundleItem item = bundle.bonusOffers[0];

        singleBonusItemRoot.SetActive(true);
        singleBonusItemSprite.atlas = GetAtlasNameForBoost(item.GetItemAsBoost());
        singleBonusItemSprite.spriteName = GetSpriteNameForBoost(item.GetItemAsBoost());
        // Quantity is shown with an "x" prefix, so a quantity of 3 reads "x3".
        singleBonusItemText.text = "x" + item.quantity.ToString();
    }

    void SetupMultipleBonusItems(MTXBundle bundle, int count) {
        multiBonusItemRoot.SetActive(true);

        // Precondition: count must not exceed the length of multiBonusItemSprites or
        // multiBonusItemTexts, or indexing throws.
        for (int i = 0; i < count; ++i)
        {
            MTXBundleItem item = bundle.bonusOffers[i];

            multiBonusItemSprites[i].atlas = GetAtlasNameForBoost(item.GetItemAsBoost());
            multiBonusItemSprites[i].spriteName = GetSpriteNameForBoost(item.GetItemAsBoost());
            multiBonusItemTexts[i].text = "x" + item.quantity.ToString();
        }
    }

    /// <summary>
    /// Indexes the boost table by the enum's integer value, as Activate does, and returns the
    /// regular icon name.
    /// </summary>
    string GetSpriteNameForBoost(Boost.BoostType boostType) {
        Boost boost = SharedManagers.boostManager.boosts[(int)boostType];
        return boost.iconSpriteName;
    }

    UIAtlas GetAtlasNameForBoost(Boost.BoostType boostType) {
        Boost boost = SharedManagers.boostManager.boosts[(int)boostType];
        return boost.iconSpriteAtlas;
    }

    /// <summary>
    /// Unity defers Destroy to the end of the frame, so the manager call still runs while this
    /// object exists.
    /// </summary>
    public void DoDestroy()
    {
        Destroy(this.gameObject);
        Managers.pointOfLossPurchaseManager.DestroyPointOfLossDialog();
    }

    /// <summary>
    /// The metrics record whether an ads button was on screen when the player chose to buy.
    /// </summary>
    public void OnAddBallsClicked()
    {
        if (adsButton != null)
        {
            MetricsManager.SendPELBERIXCustomEvents("2654",
                                                "out_of_lives",
                                                "video_available",
                                                "buy",
                                                string.Empty,
                                                string.Empty,
                                                string.Empty,
                                                false);
        }
        else
        {
            MetricsManager.SendPELBERIXCustomEvents("2654",
                                                "out_of_lives",
                                                "no_video_available",
                                                "buy",
                                                string.Empty,
                                                string.Empty,
                                                string.Empty,
                                                false);
        }

        if (!SharedManagers.transactionDecider.PreferCoins())
        {
            // Coin transactions should be asynchronous and per the client request can be 
            // completed without the dialog staying and displaying results.
            _blockingCloseDuringPurchase = true;
            ShowResultText(PurchasingText);
        }

        // Whether coins or iap, make the call and we'll see how it goes...
        if (this._acceptUpsellCallback != null)
        {
            this._acceptUpsellCallback();
        }
    }

    /// <summary>
    /// While a purchase blocks closing, the button closes the dialog only after a success and never
    /// calls the decline callback. Otherwise, a series level with a warning prefab and the warning
    /// enabled shows the warning dialog first; every other case ends the game at once.
    /// </summary>
    public void OnEndGameClicked()
    {
        if ( _blockingCloseDuringPurchase )
        {
            if (_purchaseSucceeded)
            {
                Destroy(this.gameObject);
            }

            return;
        }

        if (SharedManagers.levelManager.isLevelInSeries() && warningDialogPrefab != null && _warningEnabled)
        {
            // Boss Battle POL warning dialog
            GameObject obj = (GameObject)Instantiate(warningDialogPrefab);
            PointOfLossWarningDialog warningDialog = obj.GetComponent<PointOfLossWarningDialog>();
            // If the prefab has no PointOfLossWarningDialog, the warning object appears but has no
            // way to end the game.
            if (warningDialog != null)
            {
                warningDialog.declineWawrningCallback = EndTheGame;
            }
        }
        else
        {
            EndTheGame();
        }
    }

    /// <summary>
    /// The decline callback runs before the dialog is destroyed, so callers see the dialog still
    /// present during it.
    /// </summary>
    public void EndTheGame()
    {
        if (_declineUpsellCallback != null)
        {
            _declineUpsellCallback();
        }

        Destroy(this.gameObject);
    }

    /// <summary>
    /// Hides every button and the objective display and shows only the localized status line.
    /// Callers re-enable the buttons they need afterwards, such as ok or retry and end game.
    /// </summary>
    void ShowResultText(string text)
    {
        buyButtonContainer.SetActive(false);
        if (boostCounterBg != null)
        {
            boostCounterBg.SetActive(false);
        }

        endGameButton.SetActive(false);
        retryButton.SetActive(false);
        okButton.SetActive(false);

        primaryBoostIcon.gameObject.SetActive(false);
        objectiveIconPlaceholder.gameObject.SetActive(false);
        closeButton.SetActive(false);

        if ( bonusArea != null )
        {
            bonusArea.gameObject.SetActive(false);
        }

        objectiveText.gameObject.SetActive(false);

        resultText.gameObject.SetActive(true);
        resultText.text = SharedManagers.localizationManager.GetLocalizedString(text);
    }

    /// <summary>
    /// Mirrors Activate: it removes both event handlers, unregisters from A/B testing and hides the
    /// separately created ads button.
    /// </summary>
    void OnDestroy()
    {
        SharedManagers.boostManager.OnBoostInventoryChanged -= UpdateBoostCounter;
        
        SharedManagers.adsMediatorManager.OnRewardVideoResultChanged -= OnRewardVideoResultChanged;

        // AB Testing
        ABTestManager abTestManager = SharedManagers.abTestManager;
        abTestManager.UnregisterTestable(this);

        if (adsButton != null)
        {
            adsButton.Hide(string.Empty);
        }
    }

    void UpdateBoostCounter(Boost.BoostType boostType)
    {
        if (boostCounterBg != null)
        {
            boostCounterBg.SetActive(false);
        }
    }

    /// <summary>
    /// Set only by the money branch of ResultSuccess; it lets OnEndGameClicked close the dialog
    /// while _blockingCloseDuringPurchase is still true.
    /// </summary>
    private bool _purchaseSucceeded;
    /// <summary>
    /// When coins are preferred, the dialog closes at once without a message or callback. Otherwise
    /// purchased picks the text: true shows the purchase message, false shows the inventory
    /// message, and only the ok button remains.
    /// </summary>
    public void ResultSuccess(bool purchased = true)
    {
        if (SharedManagers.transactionDecider.PreferCoins())
        {
            Destroy(this.gameObject);
            return;
        }

        string successString = (purchased) ? PurchaseSucceededText : BallsAddedFromInventoryText;
        ShowResultText(successString);
        okButton.SetActive(true);

        _purchaseSucceeded = true;
    }

    /// <summary>
    /// Error, cancel and defer share one pattern: clear the close block, show the status, then
    /// offer retry and end game. failureReason is not displayed.
    /// </summary>
    public void ResultError(string failureReason)
    {
        _blockingCloseDuringPurchase = false;

        ShowResultText(PurchaseFailedText);
        SetupRetryButton();
    }

    /// <summary>
    /// Must run after ShowResultText, which hides both of these buttons.
    /// </summary>
    private void SetupRetryButton()
    {
        _blockingCloseDuringPurchase = false;

        retryButton.SetActive(true);
        endGameButton.SetActive(true);
    }

    public void ResultCancel(string cancelReason)
    {
        _blockingCloseDuringPurchase = false;

        ShowResultText(PurchaseCanceledText);
        SetupRetryButton();
    }

    public void ResultDefer(string deferReason)
    {
        _blockingCloseDuringPurchase = false;

        ShowResultText(PurchaseDeferredText);
        SetupRetryButton();
    }

    #region ABTestable

    public string GetABTestResourceID()
    {
        return "abtest_boss_battle";
    }

    /// <summary>
    /// Only the warning key is read; a missing key leaves _warningEnabled as set by its default or
    /// by Start.
    /// </summary>
    public void ApplyABTestVariables(Dictionary<string, string> variables)
    {
        if (variables.ContainsKey(ABTestVariableBossBattlePOLWarning))
        {
            string stringValue = variables[ABTestVariableBossBattlePOLWarning];
            ABTestManager.TryConvertValueAbsolute(stringValue, ref _warningEnabled);
        }
    }

    #endregion
}
