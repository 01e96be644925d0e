/*
 * Shows the crew gate dialog. It lets the player pass a gate for free, redeem a stored
 * CrewGateDeferred credit, buy a bundle with money or coins, ask Facebook friends through a friend
 * selector, or wait out a persisted timer. Show must run right after instantiation: it picks the
 * active buy button, fills the labels, subscribes the timer tick and blocks map input. Hide undoes
 * that and destroys the object. Payment results come back through the payment callbacks, which
 * swap the buttons for a localized result text; cancel and defer restore the buttons later through
 * ResetResult. Unlocking goes through UnlockCrewGate, which hides the dialog and then tells
 * CrewGateManager to complete the gate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SmoothMoves;
using UnityEngine;

public class GUICrewGateDialog : MonoBehaviour
{
	/// <summary>
	/// These are localization keys, not display text; ShowResultText looks each one up before
	/// showing it.
	/// </summary>
	private const string PurchasingText = "PurchaseInProgress";
	private const string PurchaseSucceededText = "PurchaseSucceeded";
	private const string PurchaseFailedText = "PurchaseFailed";
	private const string PurchaseCanceledText = "PurchaseCanceled";
	private const string PurchaseDeferredText = "PurchaseDeferred";
	/// <summary>
	/// Location tag passed to every metrics call and to the Facebook login started from this
	/// dialog.
	/// </summary>
	private const string telemetryLocation = "MAP";

	public string titleLocalizationID;
    public string descriptionLocalizationID;
    public string connectLocalizationID;
    public string askFriendsLocalizationID;
    public string masterHeartTextDescriptionID;
	public string masterHeartUnlockInTextID;

    public UILabel titleLabel;
    public UILabel descriptionLabel;
    public UILabel facebookButtonLabel;
    public UILabel unlockButtonLabel;
    public UILabel timeRemainingLabel;
    public UILabel resultText;
    public UILabel masterHeartTextDescriptionLabel;
	public UILabel masterHeartUnlockInLabel;

	public GameObject masterHeartDescriptionTitleLabel;

    public Texture defaultFriendPicture;
    public Texture bjornFriendPicture;
    public GameObject[] friendPictures;
    public UITexture[] friendPicturePlaceholders;
    public GameObject[] friendPictureCheckmarks;

    /// <summary>
    /// Show assigns either the coin or the money buy button here. ShowResultText and ResetResult
    /// toggle whichever one is set, so they rely on Show having run first.
    /// </summary>
    private GameObject unlockButton;
    public GameObject moneyBuyButton;
    public GameObject coinBuyButton;
    public UILabel coinAmount;
    public GameObject facebookButton;
    public UIButton closeButton;
    /// <summary>
    /// Seconds ResetResult waits before restoring the buttons after a canceled or deferred payment.
    /// </summary>
    public float resetAfterCancelWaitTime = 5.0f;
    public BuyButtonTextWrangler buyButtonTextManager;	// Needed to show custom Purchase dialog
	public GameObject remixStageMaster;

	//CONTINUOUS PURCHASE
	public GameObject characterPlaceholder;
	/// <summary>
	/// Widgets whose draw order within this dialog's panel decides the character's render queue in
	/// MoveCharacterToFront.
	/// </summary>
	public UIWidget[] targetWidgets;
	/// <summary>
	/// Created only for a non-remix master heart gate; Hide resets its render queue when it is set.
	/// </summary>
	CharacterAnimation _charAnim;

	// Current state
    private bool _isMasterHeartCrewGate;
    private bool _isFree;
    private bool _waitingForFacebook;
    /// <summary>
    /// True while a money purchase is pending; OnClickCloseButton ignores clicks until a payment
    /// callback clears it.
    /// </summary>
    private bool _waitingForResult;
    private bool _haveResult;
	/// <summary>
	/// Set in OnDestroy so Facebook picture callbacks that arrive late can be dropped.
	/// </summary>
	private bool _destroyed;
	private bool _useCrewGateTimer;

	/// <summary>
	/// Parsed in Show from the persisted end time; UpdateTimeRemaining compares it against the
	/// current UTC time.
	/// </summary>
	private DateTime _timerEndTime;

	private MTXBundle _mtxBundle;

    /// <summary>
    /// Start refreshes the Facebook label and friend pictures once with the current login state,
    /// because the event only reports later changes. A nonzero CrewGateDeferred count means an
    /// earlier credit is waiting, so the player is told about it at once.
    /// </summary>
    void Start()
    {
		FacebookManager fbManager = SharedManagers.facebookManager;
		fbManager.OnLoginChanged += OnFBLoginChanged;
		OnFBLoginChanged(fbManager.IsFBLoggedIn());

		if(BoostManager.GetBoostInventoryCount( Boost.BoostType.CrewGateDeferred ) > 0)
		{
			string title =  SharedManagers.localizationManager.GetLocalizedString("CrewGateTitleGeneric");
			string text =  SharedManagers.localizationManager.GetLocalizedString("UnusedCrewGateCredit");
			NativeAlertHelper.ShowNativeAlert(title, text, this.gameObject);
		}
    }

    /// <summary>
    /// The shared FacebookManager would otherwise keep a handler pointing at this destroyed dialog.
    /// </summary>
    void OnDestroy()
    {
        SharedManagers.facebookManager.OnLoginChanged -= OnFBLoginChanged;
		_destroyed = true;
    }

	/// <summary>
	/// Show sets up the dialog for one gate and must run before any button handler. The coin button
	/// is used only when coins are preferred, the catalog shows coin prices and the gate is not
	/// free. The coin label shows the product price cast to int, so 120.0 appears as 120. Both
	/// buttons are deactivated first so that exactly one ends up visible.
	/// </summary>
	public void Show( string titleLocalizationID, string descriptionLocalizationID, bool isFree, bool useCrewGateTimer, MTXBundle crewGateBundle, bool isMasterHeartDialog, CrewGateDefinition crewGateData )
    {
        _isMasterHeartCrewGate = isMasterHeartDialog;
		_isFree = isFree;
        
		_useCrewGateTimer = useCrewGateTimer;
		_mtxBundle = crewGateBundle;

		bool usePurchasesWithCoins = SharedManagers.transactionDecider.PreferCoins() && SharedManagers.catalogManager.showCoinPriceOnButtons;

		coinBuyButton.SetActive(false);
		moneyBuyButton.SetActive(false);

		if (usePurchasesWithCoins && !_isFree)
		{
			unlockButton = coinBuyButton;
			coinBuyButton.SetActive(true);

			IACProduct product = SharedManagers.catalogManager.GetProduct(_mtxBundle.bundleID);
			if (product != null)
			{
				coinAmount.text = ((int)product.GetPrice(true, product.IsOnSale())).ToString(); 
			}
		}
		else
		{
			unlockButton = moneyBuyButton;
			moneyBuyButton.SetActive(true);
		}

		LocalizationManager locMan = SharedManagers.localizationManager;

        SetText(locMan, titleLabel, titleLocalizationID);
        SetText(locMan, descriptionLabel, descriptionLocalizationID);

		if (_useCrewGateTimer)
		{
			// Get crew gate timer end time
			string endTimeStr = PersistedDataManager.instance.GetCrewGateTimerEndTime();
			// DateTime.Parse throws if the stored string is null or not a valid date, so the
			// persisted end time must be set before a timer gate is shown.
			_timerEndTime = DateTime.Parse( endTimeStr );

			// Set up time remaining UI callback
			MetaMapManager.instance.uiController.OnUpdateUI += UpdateTimeRemaining;

			TimeSpan timeRemaining = _timerEndTime - DateTime.UtcNow;
			PDebug.Log( "<color=green>Crew gate time remaining: " + timeRemaining + "</color>" );
		}

		if (_isFree)
        {
            // Free gates hide the Facebook button; UpdateFriendPictures fills their slots with a
            // fixed picture instead.
            facebookButton.SetActive(false);
        }

		MetaMapManager metaMgr = MetaMapManager.instance;
		string crewGateName = PersistedDataManager.instance.GetCrewGateName();
		int crewGateIndex = metaMgr.GetCrewGateIndex( crewGateName );

		// A negative index skips the request. Otherwise the event is numbered from one, so index 0
		// sends "crew_gate_1_launch".
		if (crewGateIndex > -1)
		{
			// Begin upsight crewgate launch content request
			string upsightEvent = "crew_gate_" + (crewGateIndex + 1) + "_launch";
			PDebug.Log( "<color=purple>Requesting Upsight " + upsightEvent + " content</color>" );
			Upsight.sendContentRequest( upsightEvent );
		}
		
        if (isMasterHeartDialog)
        {
			#region Master Heart Dialog Show

			Dictionary<string,string> replacementDict = new Dictionary<string,string>();

			// The {COUNT} token in the description text is replaced with the remaining master
			// heart level count.
			replacementDict.Add("{COUNT}", LifeManager.instance.GetMasterHeartRemainingLevelCount(true).ToString());

			masterHeartTextDescriptionLabel.text = locMan.GetLocalizedString(masterHeartTextDescriptionID,replacementDict);
			masterHeartUnlockInLabel.text = locMan.GetLocalizedString(masterHeartUnlockInTextID,null);

			if (crewGateData.isRemixStage)
			{
				remixStageMaster.SetActive(true);
			}
			else
			{
				remixStageMaster.SetActive(false);

				// The master character is instantiated, blacked out into a silhouette and kept
				// inactive. MoveCharacterToFront is then handed to InvokeWhenConditionIsTrue with
				// CanMoveCharacter as its condition, because the draw order it needs stays -1
				// until the panel can report one.
				GameObject masterPrefab = (GameObject)GameObject.Instantiate(crewGateData.masterPrefab);

				_charAnim = masterPrefab.GetComponent<CharacterAnimation> ();

				SilhouetteCharacter ();

				masterPrefab.SetActive (false);

				this.InvokeWhenConditionIsTrue( MoveCharacterToFront, CanMoveCharacter );
			}

			#endregion
        }

        if (!_isFree)
        {
		//Show product info
			buyButtonTextManager.SetBundleForSale( _mtxBundle );
        }

		// Blocks map input beneath the dialog; Hide releases it.
		MetaMapManager.instance.uiController.BlockInput (true);
    }

	/// <summary>
	/// Returns true once DialogManager reports a draw order of 0 or more for the target widgets in
	/// this panel.
	/// </summary>
	bool CanMoveCharacter()
	{
		UIPanel panel = base.gameObject.GetComponent<UIPanel>();
		
		return DialogManager.GetDrawOrder( panel, targetWidgets ) > -1;
	}

	/// <summary>
	/// The character's render queue becomes the panel's starting queue plus the draw order plus
	/// one; for example, a starting queue of 3000 and a draw order of 2 give 3003. The character is
	/// then reparented under the placeholder. Its old local position is divided by its old x scale
	/// and its scale is reset to one, so a position of (100, 40, 0) at scale 2 becomes (50, 20, 0).
	/// </summary>
	void MoveCharacterToFront()
	{
		UIPanel panel = base.gameObject.GetComponent<UIPanel>();
		int drawOrder = DialogManager.GetDrawOrder (panel, targetWidgets);

		// Move character to the bottom of our newly-added ui panel.
		// We add 1 because the draw order is zero-based.

		_charAnim.gameObject.SetActive (true);

		_charAnim.SetRenderQueue (panel.startingRenderQueue + drawOrder + 1);
		Transform charTransform = _charAnim.transform;

		Vector3 curPosition = charTransform.localPosition;
		Vector3 curScale = charTransform.localScale;

		charTransform.parent = characterPlaceholder.transform;

		float currentScale = curScale.x;	// I don't know why, but curScale.x and _char.transform.localScale.x are different.

		charTransform.localPosition = curPosition / currentScale;
		charTransform.localScale = Vector3.one;
	}
	
	/// <summary>
	/// Tints the character's bone mesh black and sets updateColors on its BoneAnimation.
	/// </summary>
	void SilhouetteCharacter()
	{
		BoneAnimation boneAnim = _charAnim.GetComponent<BoneAnimation>();
		boneAnim.SetMeshColor( Color.black );
		boneAnim.updateColors = true;
	}

    /// <summary>
    /// Hide undoes what Show set up: it unblocks input, drops the timer callback, resets the
    /// character's render queue to -1 and destroys the dialog. Unity defers the destruction to the
    /// end of the frame, so code that runs after a Hide call in the same method still executes.
    /// </summary>
    void Hide()
    {
		MetaMapManager.instance.uiController.BlockInput( false );

		if (_useCrewGateTimer)
		{
			// Clear crew gate UI callback
			MetaMapManager.instance.uiController.OnUpdateUI -= UpdateTimeRemaining;
		}

		// Reset render queue
		if( _charAnim != null )
		{
			_charAnim.SetRenderQueue(-1);
		}

		GameObject.Destroy(gameObject);
    }

    /// <summary>
    /// A null or empty ID leaves the label's current text untouched.
    /// </summary>
    void SetText(LocalizationManager localizationManager, UILabel label, string localizationID)
    {
        if (!string.IsNullOrEmpty(localizationID))
        {
            label.text = localizationManager.GetLocalizedString(localizationID);
        }
    }

    /// <summary>
    /// There are three paths. A free gate unlocks at once. A stored CrewGateDeferred credit is
    /// redeemed through BuyCrewGate without charging, and the result is saved. Otherwise the bundle
    /// is bought through the transaction decider. The funnel event is tagged "purchase" for both
    /// the credit path and the paid path.
    /// </summary>
    public void OnClickUnlockButton()
    {
        if (_isFree)
        {
            ShowResultText("Unlocked!");
            UnlockCrewGate(friendsHelped: false, timerCompleted: false);
        }
		else if(BoostManager.GetBoostInventoryCount( Boost.BoostType.CrewGateDeferred ) > 0)
		{
			ShowResultText("Unlocked!");
			BuyCrewGate();	//No purchase, just 'refund' crew gate return
			PersistedDataManager.instance.Save();
		}
        else
        {
			// For money purchases the dialog shows a progress text and locks the close button
			// until a payment callback answers; coin purchases skip this lock.
			if(!SharedManagers.transactionDecider.PreferCoins())
			{
				ShowResultText(PurchasingText);
				_waitingForResult = true;
				closeButton.enabled = false;
			}

			// The final completion callback does nothing; the unlock happens in
			// OnPaymentDidComplete.
			Action<string> OnPurchaseComplete = ( str ) =>
			{};

			SharedManagers.transactionDecider.PurchaseBundle(_mtxBundle.bundleID, 
			                                                 OnPaymentDidComplete, 
			                                                 OnPaymentError, 
			                                                 OnPaymentDidCancel, 
			                                                 OnPaymentDidDefer,
			                                                 OnPurchaseComplete);
        }
		CrewGateManager.instance.SendCrewGateFunnelEvent( PersistedDataManager.instance.GetCrewGateName(), _isFree ? "free" : "purchase" );
    }

    /// <summary>
    /// When the player is logged out, this sets _waitingForFacebook, which OnFBLoginChanged clears
    /// and OnClickCloseButton checks to report a canceled connect. When logged in, it opens the
    /// friend selector to ask friends for crew.
    /// </summary>
    public void OnClickFacebookButton()
    {
		FacebookManager fbMgr = SharedManagers.facebookManager;
		if (!fbMgr.IsFBLoggedIn())
		{
			_waitingForFacebook = true;

			//Send Metrics
			MetricsManager.SendPELBERIXCustomEvents("2645", telemetryLocation, "CONNECT");
			
			MetricsManager.telemetry_rloc = telemetryLocation;
			MetricsManager.telemetry_revt = "FBCONNECT";
			MetricsManager.telemetry_rsvt = "CONNECT";
			MetricsManager.telemetry_rslt = "COMPLETE";
			MetricsManager.telemetry_fbcr = "+1 Life";
			MetricsManager.telemetry_rtyp = string.Empty;
			MetricsManager.telemetry_rqid = string.Empty;
			MetricsManager.telemetry_rqrid = string.Empty;
			MetricsManager.SendCopernicusSocialData();
			
			fbMgr.FBLogin( telemetryLocation );
		}
		else
		{
			CrewGateManager.instance.SendCrewGateFunnelEvent( PersistedDataManager.instance.GetCrewGateName(), "beg" );

			//Send Metrics
			MetricsManager.SendPELBERIXCustomEvents("2647", telemetryLocation, "SHOW");
			
			MetricsManager.telemetry_rloc = telemetryLocation;
			MetricsManager.telemetry_revt = "SHOW";
			MetricsManager.telemetry_rsvt = string.Empty;
			MetricsManager.telemetry_rslt = string.Empty;
			MetricsManager.telemetry_rtyp = string.Empty;
			MetricsManager.telemetry_rqid = string.Empty;
			MetricsManager.telemetry_rqrid = string.Empty;
			MetricsManager.SendCopernicusSocialData();
			
			MessageManager.instance.ShowFriendSelector(MessageData.RequestType.RequestCrew, "AskForHelpDialogTitle", "2647", telemetryLocation);
		}
    }

    /// <summary>
    /// Clicks are ignored while a money purchase is pending. Hide runs before the Upsight lookup,
    /// but destruction waits until the end of the frame, so the rest of the method still runs.
    /// </summary>
    public void OnClickCloseButton()
    {
        if (!_waitingForResult)
        {	
            if (_waitingForFacebook)
            {
				//Send Metrics
				MetricsManager.SendPELBERIXCustomEvents("2645", telemetryLocation, "CANCEL");
				
				MetricsManager.telemetry_rloc = telemetryLocation;
				MetricsManager.telemetry_revt = "FBCONNECT";
				MetricsManager.telemetry_rsvt = "CANCEL";
				MetricsManager.telemetry_rslt = "CANCEL";
				MetricsManager.telemetry_fbcr = string.Empty;
				MetricsManager.telemetry_rtyp = string.Empty;
				MetricsManager.telemetry_rqid = string.Empty;
				MetricsManager.telemetry_rqrid = string.Empty;
				MetricsManager.SendCopernicusSocialData();
            }

			CrewGateManager.instance.SendCrewGateFunnelEvent( PersistedDataManager.instance.GetCrewGateName(), "close" );

            Hide();

			//Send Upsight provided 'Close button pressed' upsight event ***
			int launchLevelIndex = SharedManagers.levelManager.GetCrewGateIndexForLevel(PersistedDataManager.instance.GetCrewGateName());

			if( launchLevelIndex > -1 ) 
			{
				string upsightEvent = "crew_gate_" + ( launchLevelIndex + 1 ) + "_close";
				
				PDebug.Log( "<color=purple>Requesting Upsight " + upsightEvent + " content</color>" );
				Upsight.sendContentRequest( upsightEvent );
			}
        }
    }

	/// <summary>
	/// Looks up the map's crew gate object by the persisted crew gate name.
	/// </summary>
	private static MetaMapCrewGate GetMetaMapCrewGate()
{
		string crewGateName = PersistedDataManager.instance.GetCrewGateName();
		MetaMapCrewGate crewGate = MetaMapManager.instance.GetCrewGateForLevel(crewGateName);

		return crewGate;
	}

    /// <summary>
    /// Switches the Facebook button between the ask-friends and connect texts and redraws the
    /// friend pictures. Any login change ends the wait started by OnClickFacebookButton, whether or
    /// not the login succeeded.
    /// </summary>
    void OnFBLoginChanged(bool loggedIn)
    {
        LocalizationManager localizationManager = SharedManagers.localizationManager;
        SetText(localizationManager, facebookButtonLabel, loggedIn ? askFriendsLocalizationID : connectLocalizationID);

        if (_waitingForFacebook)
        {
            _waitingForFacebook = false;
        }

        UpdateFriendPictures(loggedIn);
    }

    /// <summary>
    /// A free gate fills every slot with the fixed picture and shows its checkmark. When logged in,
    /// the first min(slots, stored IDs) slots show checkmarks and load pictures asynchronously, and
    /// the rest get the default picture; for example, 5 slots and 2 IDs load slots 0 and 1 and
    /// reset slots 2 to 4. On a paid gate while logged out, nothing changes. A non-empty checkmark
    /// array is indexed like the placeholders, so it needs at least as many entries.
    /// </summary>
    void UpdateFriendPictures(bool loggedIn)
    {
        int maxPics = friendPicturePlaceholders.Length;
        bool hasCheckMarks = friendPictureCheckmarks.Length > 0;
        
        if (_isFree)
        {
			for(int i = 0; i < maxPics; i++)
			{
				friendPicturePlaceholders[i].mainTexture = bjornFriendPicture;
				if (hasCheckMarks)
					friendPictureCheckmarks[i].SetActive(true);
			}
        }
        else if (loggedIn)
        {
            FacebookManager fbManager = SharedManagers.facebookManager;

            List<string> facebookIDs = PersistedDataManager.instance.GetCrewGateFacebookIDs();

            int count = Math.Min(maxPics, facebookIDs.Count);

            for (int i = 0; i < count; ++i)
            {
                string facebookID = facebookIDs[i];
                if (hasCheckMarks)
                    friendPictureCheckmarks[i].SetActive(true);
                fbManager.LoadFriendPicture(facebookID, SetFriendPicTexture);
            }

			for (int i = count; i < maxPics; ++i)
			{
				friendPicturePlaceholders[i].mainTexture = defaultFriendPicture;
			}
			
        }
    }

    /// <summary>
    /// Called back by LoadFriendPicture. The slot is the ID's position in a freshly read copy of
    /// the persisted list, and IDs beyond the last slot are dropped.
    /// </summary>
    void SetFriendPicTexture(string fbid, Texture texture)
    {
		if (_destroyed)
			return;
		
		List<string> facebookIDs = PersistedDataManager.instance.GetCrewGateFacebookIDs();
        int index = facebookIDs.IndexOf(fbid);
        if (index < friendPicturePlaceholders.Length)
        {
            friendPicturePlaceholders[index].mainTexture = texture;
        }
    }

    /// <summary>
    /// Takes a localization key. It hides both action buttons, and for master heart gates also the
    /// description, so only the result text remains.
    /// </summary>
    void ShowResultText(string text)
    {
        facebookButton.SetActive(false);
        unlockButton.SetActive(false);
        resultText.gameObject.SetActive(true);
        resultText.text = SharedManagers.localizationManager.GetLocalizedString(text);

        if (_isMasterHeartCrewGate)
        {
            masterHeartTextDescriptionLabel.gameObject.SetActive(false);
            masterHeartDescriptionTitleLabel.SetActive(false);
        }
    }

    /// <summary>
    /// After resetAfterCancelWaitTime seconds, this restores the buttons and texts that
    /// ShowResultText hid. Only the cancel and defer callbacks start it, so a failure text stays
    /// until the dialog is closed.
    /// </summary>
    IEnumerator ResetResult()
    {
        yield return new WaitForSeconds(resetAfterCancelWaitTime);

        _haveResult = false;
        _waitingForResult = false;
        facebookButton.SetActive(true);
        unlockButton.SetActive(true);
        resultText.gameObject.SetActive(false);

        if (_isMasterHeartCrewGate)
        {
            masterHeartTextDescriptionLabel.gameObject.SetActive(true);
            masterHeartDescriptionTitleLabel.SetActive(true);
        }
    }

    /// <summary>
    /// Hide runs first, so CrewGateManager completes the gate after map input is unblocked and the
    /// timer callback has been removed.
    /// </summary>
    void UnlockCrewGate( bool friendsHelped, bool timerCompleted )
    {
        Hide();
        CrewGateManager.instance.CompleteCrewGate(friendsHelped, timerCompleted);
    }

	/// <summary>
	/// For example, a crew gate named "gate3" gives "crew_gate_gate3".
	/// </summary>
	private static string GetIAPName()
	{
		string iapName = "crew_gate_" + PersistedDataManager.instance.GetCrewGateName();
		return iapName;
	}
	
	/// <summary>
	/// Failure reads the price in cents straight from _mtxBundle and, unlike cancel and defer, does
	/// not schedule ResetResult.
	/// </summary>
	void OnPaymentError(string reason)
	{
		PDebug.Log("Payment error: " + reason);

		string iapName = GetIAPName();
		int costInCents = SharedManagers.transactionManager.TryGetCatalogItemPriceInCents(_mtxBundle);
		
		MetricsManager.SendPELBERIXCustomEvents("2641", telemetryLocation, "IAP_PURCHASE", "IAP_FAIL", iapName, costInCents.ToString());

		PDebug.Log("telemetry call: purchase error at the App Store step");
		
		ShowResultText(PurchaseFailedText);
		_haveResult = true;
		_waitingForResult = false;
        closeButton.enabled = true;
	}

	/// <summary>
	/// Reports the cancel, shows the canceled text, re-enables closing and restores the buttons
	/// after the reset delay.
	/// </summary>
	void OnPaymentDidCancel(string reason)
    {
		PDebug.Log("Payment canceled: " + reason);

		SendPurchasedCancelMetrics();
		
		ShowResultText(PurchaseCanceledText);
		_haveResult = true;
		_waitingForResult = false;
		closeButton.enabled = true;
        StartCoroutine(ResetResult());
    }

	/// <summary>
	/// Handled like a cancel but reported and shown as deferred.
	/// </summary>
	void OnPaymentDidDefer(string reason)
	{
		PDebug.Log("Payment deferred: " + reason);
		
		SendPurchasedDeferMetrics();
		
		ShowResultText(PurchaseDeferredText);
		_haveResult = true;
		_waitingForResult = false;
		closeButton.enabled = true;
		StartCoroutine(ResetResult());
	}

	void SendPurchasedCancelMetrics()
	{
		string iapName = GetIAPName();
		MTXBundle bundle = CrewGateManager.instance.GetBundleForCrewGate(PersistedDataManager.instance.GetCrewGateName());
		float price = SharedManagers.transactionManager.TryGetCatalogItemPrice(bundle);

		// The price is truncated to whole cents, so 4.5 becomes 450.
		int costInCents = (int)(price * 100.0f);

		MetricsManager.SendPELBERIXCustomEvents("2641", telemetryLocation, "IAP_PURCHASE", "IAP_CANCEL", iapName, costInCents.ToString());
		PDebug.Log("telemetry call: player declines the purchase option");
	}

	void SendPurchasedDeferMetrics()
	{
		string iapName = GetIAPName();
		MTXBundle bundle = CrewGateManager.instance.GetBundleForCrewGate(PersistedDataManager.instance.GetCrewGateName());
		float price = SharedManagers.transactionManager.TryGetCatalogItemPrice(bundle);

		int costInCents = (int)(price * 100.0f);

		MetricsManager.SendPELBERIXCustomEvents("2641", telemetryLocation, "IAP_PURCHASE", "IAP_DEFER", iapName, costInCents.ToString());
		PDebug.Log("telemetry call: player declines the purchase option");
	}

	/// <summary>
	/// Reports the same truncated cent price to the metrics events and the Copernicus commerce
	/// data, and passes the unconverted price to Swrve with quantity 1 and currency "USD".
	/// </summary>
	private static void SendPurchaseCompleteMetrics()
	{
		string iapName = GetIAPName();
		MTXBundle bundle = CrewGateManager.instance.GetBundleForCrewGate(PersistedDataManager.instance.GetCrewGateName());
		float price = SharedManagers.transactionManager.TryGetCatalogItemPrice(bundle);
		
		int costInCents = (int)(price * 100.0f);
		
		MetricsManager.SendPELBERIXCustomEvents("2641", telemetryLocation, "IAP_PURCHASE", "IAP_SUCCESS", iapName, costInCents.ToString());
		MetricsManager.SendPELBERIXCustomEvents("2642", "SOURCE", "BUY", iapName);
		
		MetricsManager.telemetry_sku = iapName;
		MetricsManager.telemetry_skuty = "GATES";
		MetricsManager.telemetry_iapcent = costInCents;
		MetricsManager.telemetry_iaploc = telemetryLocation;
		MetricsManager.SendCopernicusECommData();

		PDebug.Log("telemetry call: player completed the purchase at the App Store step");

        SwrveComponent.Instance.SDK.Iap(1, iapName, price, "USD");
	}

	/// <summary>
	/// The order of steps matters. The bundle is granted and the gate unlocked before the metrics
	/// are sent and the result text is shown, and an immediate save follows. BuyCrewGate already
	/// calls Hide for crew gate items, but destruction waits until the end of the frame, so the
	/// remaining lines still run on this object.
	/// </summary>
	void OnPaymentDidComplete()
    {
        PDebug.Log("Payment completed");

        // This feels a bit hackish, but watever, it works
        PersistedDataManager.instance.RecordUserHasMonetized();
        BuyCrewGate();
                
		SendPurchaseCompleteMetrics();

        ShowResultText(PurchaseSucceededText);
        _haveResult = true;
        _waitingForResult = false;
        closeButton.enabled = true;

        PersistedDataManager.instance.SaveImmediate(true);
    }

    /// <summary>
    /// Bonus offers are processed before the primary offer, and a null bonus array is skipped.
    /// </summary>
    void BuyCrewGate()
    {
        if (_mtxBundle.bonusOffers != null)
        {
            int count = _mtxBundle.bonusOffers.Length;
            for (int i = 0; i < count; ++i)
            {
                ProcessStoreItemID(_mtxBundle.bonusOffers[i].itemID);
            }
        }
        ProcessStoreItemID(_mtxBundle.primaryOffer.itemID);
		
	}
	
	/// <summary>
	/// Only the two crew gate items unlock the gate, and both activate a CrewGateDeferred boost
	/// first. Unlimited lives are activated only when not already active, so a repeat grant does
	/// not activate the boost again. Any other item ID is ignored.
	/// </summary>
	void ProcessStoreItemID(StoreItemID itemID)
	{
		switch (itemID)
		{
			case StoreItemID.CrewGateA:
				SharedManagers.boostManager.ActivateBoost (Boost.BoostType.CrewGateDeferred);
				UnlockCrewGate(friendsHelped: false, timerCompleted: false);
				break;
			case StoreItemID.CrewGateB:
				SharedManagers.boostManager.ActivateBoost(Boost.BoostType.CrewGateDeferred);
				UnlockCrewGate(friendsHelped: false, timerCompleted: false);
				break;
			case StoreItemID.UnlimitedLives:
				// Unlimited life boost
				if( !PersistedDataManager.instance.GetUnlimitedLivesActive() )
				{
					SharedManagers.boostManager.ActivateBoost(Boost.BoostType.UnlimitedLives);
					PersistedDataManager.instance.SetUnlimitedLivesActive( true );
				}
				
				break;
		}
	}
	
	/// <summary>
	/// Runs on each OnUpdateUI tick. With 90 seconds left, the label shows that span. Once the end
	/// time has strictly passed, the gate unlocks with timerCompleted set to true, and Hide then
	/// removes this callback.
	/// </summary>
	void UpdateTimeRemaining()
	{
		TimeSpan timeRemainingTimeSpan = _timerEndTime - DateTime.UtcNow;
		if (timeRemainingTimeSpan.CompareTo(TimeSpan.Zero) < 0)
		{
			UnlockCrewGate( friendsHelped: false, timerCompleted: true );
		}
		else if (timeRemainingLabel != null)
        {
			timeRemainingLabel.text = SharedManagers.localizationManager.GetTimeString(timeRemainingTimeSpan);
        }
    }
}
