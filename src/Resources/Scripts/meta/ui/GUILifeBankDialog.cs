/*
 * Runs the dialog for refilling lives, which offers four routes: spending a stored
 * deferred-purchase token, buying a life pack with coins or money, watching a rewarded video for
 * one life, or asking friends. Awake picks which buy button is live before Start runs. Start then
 * hooks the map's UI-update event, or falls back to refreshing every frame, and subscribes to
 * video-ad results. Purchase callbacks swap the dialog into a result message and set
 * `_waitingForResult` and `_haveResult`, which OnUpdateUI and OnCloseButtonRelease both read.
 * OnDestroy undoes the subscriptions and raises OnClose.
 */
using System;
using System.Collections;
using UnityEngine;

public class GUILifeBankDialog : MonoBehaviour
{
	/// <summary>
	/// Raised from AddLives after LifeManager has been credited. It is not raised by the static
	/// recovery path, which has no instance.
	/// </summary>
	public event Action OnLivesAdded;
	/// <summary>
	/// Raised from OnDestroy, so it fires however the dialog goes away: the close button, a coin
	/// purchase, or the ad confirmation.
	/// </summary>
	public event Action OnClose;
	private const string GetMoreLivesText = "LifeBankDialogTitleGetMoreLives";
	private const string MaxLivesText = "LifeBankDialogTitleMaxLives";
	private const string PurchasingText = "LifeBankDialogPurchasing";
	private const string PurchaseSucceededText = "LifeBankDialogPurchaseSucceeded";
	private const string PurchaseFailedText = "LifeBankDialogPurchaseFailed";
	private const string PurchaseCanceledText = "LifeBankDialogPurchaseCanceled";
	private const string PurchaseDeferredText = "LifeBankDialogPurchaseDeferred";
	private const string UnusedLivesText = "LifeBankUnusedLives";

	private string _localizedGetMoreLivesText;
	private string _localizedMaxLivesText;

	public UILabel titleText;
	public UILabel timeToNextLife;
	public UILabel nextLifeTime;
	/// <summary>
	/// Points at either coinBuyButton or moneyBuyButton, chosen in Awake. Every later show or hide
	/// of the buy button goes through this alias.
	/// </summary>
	GameObject moreLivesButton;
	public GameObject askButton;
	public UIButton closeButton;
	public UILabel resultText;
	public GameObject signInText;

	public GameObject moneyBuyButton;
	public GameObject coinBuyButton;

	public UILabel coinAmount;
	public UIToggle livesNotificationCheckbox;
	public BuyButtonTextWrangler buyButtonTextManager;

	/// <summary>
	/// Static, so it outlives any one dialog and can be read by the static
	/// SendPurchaseCompleteMetrics.
	/// </summary>
	public static string telemetryLocation;

	/// <summary>
	/// Set when there is no MetaMapManager to push OnUpdateUI events, so Update polls instead.
	/// </summary>
	bool _manualUpdateUI = false;
	/// <summary>
	/// True while a money purchase is in flight. It blocks closing and hides the timer, buy and ask
	/// widgets.
	/// </summary>
	bool _waitingForResult = false;
	/// <summary>
	/// True once a purchase outcome has been shown. It keeps OnUpdateUI from bringing the countdown
	/// back and stops close from counting as a decline.
	/// </summary>
	bool _haveResult = false;

	public float resetAfterCancelWaitTime = 5.0f;
	
	public GameObject facebookDialogPrefab;

	public GameObject adsButtonPrefab;
	public GameObject adsConfirmationPrefab;

	private AdsPopUpButton adsButton;
	
	// Use this for initialization
	void Start ()
	{
		// Relies on Awake having already set moreLivesButton, because OnUpdateUI below touches it.
		if(MetaMapManager.instance != null)
		{
			MetaMapManager.instance.uiController.OnUpdateUI += OnUpdateUI;
		}
		else
		{
			_manualUpdateUI = true;
		}
		
		// Restores the checkbox from the same preference key that OnNotifcationCheckboxToggle
		// writes.
		livesNotificationCheckbox.value = Preferences.GetPreference("Get full lives notifications");
		
		// Localized strings
		_localizedGetMoreLivesText = SharedManagers.localizationManager.GetLocalizedString(GetMoreLivesText);
		
		_localizedMaxLivesText = SharedManagers.localizationManager.GetLocalizedString(MaxLivesText);
		
		// A player with no lives but a held deferred token gets an alert, since pressing buy will
		// spend that token instead of charging.
		if (LifeManager.instance.GetLifeCount() <= 0 && BoostManager.GetBoostInventoryCount(Boost.BoostType.ExtraLivesDeferred) > 0)
		{	
			string buttonText = SharedManagers.localizationManager.GetLocalizedString(UnusedLivesText);
			
			NativeAlertHelper.ShowNativeAlert(_localizedGetMoreLivesText, buttonText, gameObject, "", "");
		}

		buyButtonTextManager.SetBundleForSale(SharedManagers.mtxBundleManager.GetSingleItemMTXBundle(StoreItemID.MoreLives));

		OnUpdateUI();

		int amount = SharedManagers.transactionManager.TryGetCatalogItemPriceInCents(StoreItemID.MoreLives);
        MetricsManager.SendPELBERIXCustomEvents("2641",
                                 telemetryLocation,
                                 "",
                                 "",
                                 "more_lives_5",
                                 "",
                                 "",
                                 false);
		
		PDebug.Log("telemetry call: player was presented with the purchase dialog");
		
		// Video ads
		SharedManagers.adsMediatorManager.OnRewardVideoResultChanged += OnRewardVideoResultChanged;
		
		// Offers the ad only when a video can be shown, the network is up, and lives are below the
		// maximum. If only the ShouldShowAds check fails, no button is made and no
		// "no_video_available" metric is sent.
		if (SharedManagers.adsMediatorManager.CanShowRewardVideo(MediatorType.Auto) && NetworkHelper.CheckForActiveNetworkConnection(this.gameObject, false) && LifeManager.instance.GetLifeCount() < LifeManager.CalculateMaxLives())
		{
			if (SharedManagers.adsMissionControl.ShouldShowAds(AdsMissionControl.AdsServingLocation.LifeBankDialog))
			{
				GameObject adsObj = (GameObject)Instantiate(adsButtonPrefab);
		
				adsButton = adsObj.GetComponent<AdsPopUpButton>();
		
				adsButton.Show(AdsPopUpButton.RVRewardType.Lives, "ADS_PLAY_FOR_FREE");
			}
		}
		else
		{
			MetricsManager.SendPELBERIXCustomEvents("2654", "out_of_lives", "no_video_available", "", "", "", "", false);
		}
	}
	
	void Awake()
	{
        // Coins are chosen only when the transaction decider prefers them and the catalog allows
        // coin prices on buttons. Both buttons are hidden first, so exactly one ends up active.
        bool preferCoins = SharedManagers.transactionDecider.PreferCoins() && SharedManagers.catalogManager.showCoinPriceOnButtons;
		coinBuyButton.SetActive(false);
		moneyBuyButton.SetActive(false);
		if(preferCoins)
		{
			moreLivesButton = coinBuyButton;
			coinBuyButton.SetActive(true);
			
			IACProduct catalogItem = SharedManagers.catalogManager.GetProduct("MoreLives_Single");
			if(catalogItem != null)
			{
				// The coin price is cast to int, which drops any fraction, for example 12.7 shows
				// as 12.
				coinAmount.text = ((int)(catalogItem.GetPrice(true, catalogItem.IsOnSale()))).ToString();
			}
		}
		else
		{
			moreLivesButton = moneyBuyButton;
			moneyBuyButton.SetActive(true);
		}
	}
	
	void OnRewardVideoResultChanged(MediatorType type, int credit)
	{
		// Any non-negative credit counts as a finished video. The life is added without closing,
		// and the dialog is destroyed only when the confirmation's callback runs.
		if(credit >= 0)
		{
			adsButton.Enable(false);

			AddLives(1, false);
			
			// Confirmation
			GameObject confrimObj = (GameObject)Instantiate(adsConfirmationPrefab);
			
			AdsConfirmation ads = confrimObj.GetComponent<AdsConfirmation>();
			ads.Show(AdsPopUpButton.RVRewardType.Lives, "ADS_EXTRA_LIFE", () => {
	            adsButton.Enable(true);
	            Destroy(gameObject);
	        });
			
			// telemetery
			MetricsManager.SendPELBERIXCustomEvents("2654", "out_of_lives", "video_available", "click_watch", type.ToString(), "complete", "plus_1_life", false);
		}
		else
		{
			// A negative credit means the video did not pay out; the ad button is re-enabled so it
			// can be tried again.
			adsButton.Enable(true);
			
			// telemetery
			MetricsManager.SendPELBERIXCustomEvents("2654", "out_of_lives", "video_available", "cancel", type.ToString(), "fail", "plus_1_life", false);
		}
	}
	
	/// <summary>
	/// Unsubscribes here so that neither the ad mediator nor the map UI controller calls back into
	/// a destroyed dialog.
	/// </summary>
	void OnDestroy()
	{
		// Video ads
		SharedManagers.adsMediatorManager.OnRewardVideoResultChanged -= OnRewardVideoResultChanged;

		// Ads
		if (adsButton != null)
		{
			adsButton.Hide("");
		}
		
		// Callback
		if(OnClose != null)
		{
			OnClose();
		}

		if(MetaMapManager.instance != null)
		{
			MetaMapManager.instance.uiController.OnUpdateUI -= OnUpdateUI;
		}
	}

	// Update is called once per frame
	public void Update() {
		// Only active when Start found no MetaMapManager.
		if(_manualUpdateUI)
		{
			OnUpdateUI();
		}
	}
	
	/// <summary>
	/// A held deferred token is always consumed before any purchase is started. Telemetry below is
	/// sent for both routes.
	/// </summary>
	public void OnMoreLivesButtonRelease() {

		if(BoostManager.GetBoostInventoryCount(Boost.BoostType.ExtraLivesDeferred) > 0)
		{
			SharedManagers.boostManager.ActivateBoost(Boost.BoostType.ExtraLivesDeferred);	
			OnUsedDeferredPurchaseTokenComplete();
			
		}
		else
		{
			Action<string> rv = s => {
			};
			
			// Only the money route shows "purchasing" and locks the close button. A coin purchase
			// leaves the dialog as it is, and OnPaymentDidComplete destroys it on success.
			if (!SharedManagers.transactionDecider.PreferCoins())
			{
				ShowResultText(PurchasingText);
				
				_waitingForResult = true;
				
				closeButton.enabled = false;
			}
			
			SharedManagers.transactionDecider.PurchaseBundle("MoreLives_Single", 
				OnPaymentDidComplete,
				OnPaymentError, 
				OnPaymentDidCancel,
		        OnPaymentDidDefer,
		        rv);
		}
		
		if (adsButton != null)
		{
			MetricsManager.SendPELBERIXCustomEvents("2654", "out_of_lives", "video_available", "buy", "", "", "", false);
		}
		else
		{
			MetricsManager.SendPELBERIXCustomEvents("2654", "out_of_lives", "no_video_available", "buy", "", "", "", false);
		}
	}
	
	/// <summary>
	/// Completes the token route like a purchase: it shows success and saves. LifeManager is not
	/// credited here and OnLivesAdded is not raised.
	/// </summary>
	void OnUsedDeferredPurchaseTokenComplete() {
		ShowResultText(PurchaseSucceededText);
		_haveResult = true;
		_waitingForResult = false;
		
		PersistedDataManager.instance.Save();
	}
	
	/// <summary>
	/// Hides the title, timers, ask and buy buttons and shows only the localized result.
	/// ResetResult and the next OnUpdateUI bring back what they control.
	/// </summary>
	void ShowResultText(string text) {
		moreLivesButton.SetActive(false);
		askButton.SetActive(false);
		titleText.gameObject.SetActive(false);
		timeToNextLife.gameObject.SetActive(false);
		nextLifeTime.gameObject.SetActive(false);
		resultText.gameObject.SetActive(true);
		
		resultText.text = SharedManagers.localizationManager.GetLocalizedString(text);
	}
	
	
	/// <summary>
	/// Failure shows its message, unlocks closing, and saves immediately. The result stays on
	/// screen; only cancel schedules a reset.
	/// </summary>
	void OnPaymentError(string reason) {
		PDebug.Log("Payment error: " + reason);
		int amount = SharedManagers.transactionManager.TryGetCatalogItemPriceInCents(StoreItemID.MoreLives);
        MetricsManager.SendPELBERIXCustomEvents("2641",
                                 telemetryLocation,
                                 "IAP_PURCHASE",
                                 "IAP_FAIL",
                                 "more_lives_5",
                                 "",
                                 "");

		PDebug.Log("telemetry call: purchase error at the App Store step");
		
			
		ShowResultText(PurchaseFailedText);
		_haveResult = true;
		_waitingForResult = false;
		closeButton.enabled = true;
		
		PersistedDataManager.instance.RecordLifePacksPurchase();
		PersistedDataManager.instance.SaveImmediate(true);
	}
	
	/// <summary>
	/// Cancel also sends the decline metric and, after resetAfterCancelWaitTime seconds, returns
	/// the dialog to its buy state.
	/// </summary>
	void OnPaymentDidCancel(string reason) {
		PDebug.Log("Payment canceled: " + reason);
		SendPurchasedCancelMetrics();
		ShowResultText(PurchaseCanceledText);
		_haveResult = true;
		_waitingForResult = false;
		closeButton.enabled = true;
		
		StartCoroutine(ResetResult());
	}
	
	/// <summary>
	/// Clears both flags so the next OnUpdateUI shows the countdown again. With the default of 5
	/// seconds, the buttons return 5 seconds after cancel.
	/// </summary>
	IEnumerator ResetResult() {
		yield return new WaitForSeconds(resetAfterCancelWaitTime);
		_haveResult = false;
		_waitingForResult = false;
		moreLivesButton.SetActive(true);
		askButton.SetActive(true);
		resultText.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Static so that both the dialog and the recovery path can report a sale.
	/// </summary>
	static void SendPurchaseCompleteMetrics() {
		float price = SharedManagers.transactionManager.TryGetCatalogItemPrice(StoreItemID.MoreLives);
		
		// The cast truncates rather than rounds, so a price of 1.99 gives 199 cents.
		int price100 = (int)(price * 100.0f);
		
    	MetricsManager.SendPELBERIXCustomEvents("2641",
                                 telemetryLocation,
                                 "IAP_PURCHASE",
                                 "IAP_SUCCESS",
                                 "more_lives_5",
                                 price100.ToString(),
                                 "");
        
		MetricsManager.SendPELBERIXCustomEvents("2642", 
             "SOURCE", 
             "BUY", 
             "more_lives_5",
                                 "",
                                 "",
                                 "");
		
		MetricsManager.telemetry_sku     = "more_lives_5";
		MetricsManager.telemetry_skuty   = "LIVES";
		MetricsManager.telemetry_iapcent = price100;
		MetricsManager.telemetry_iaploc  = telemetryLocation;
		MetricsManager.SendCopernicusECommData();

		PDebug.Log("telemetry call: player completed the purchase at the App Store step");

        SwrveComponent.Instance.SDK.Iap(1, "More_Lives_5", price, "USD");
	}

	/// <summary>
	/// Lets a purchase that completes with no dialog open still grant a full refill and report the
	/// sale, without any UI or OnLivesAdded.
	/// </summary>
	public static void OnPaymentDidComplete_Static() {
		PDebug.Log("Add lives transaction recovered");
	
		PersistedDataManager.instance.RecordUserHasMonetized();
				
		AddLives_Static();
		
		SendPurchaseCompleteMetrics();
	}



	/// <summary>
	/// A completed purchase grants CalculateMaxLives lives, not just enough to reach the cap. It
	/// then shows success and saves before the coin route closes the dialog.
	/// </summary>
	void OnPaymentDidComplete() {
		PDebug.Log("Payment completed");
		PersistedDataManager.instance.RecordUserHasMonetized();
		
		AddLives(LifeManager.CalculateMaxLives(), false);

		SendPurchaseCompleteMetrics();
			
		ShowResultText(PurchaseSucceededText);
		_haveResult = true;
		_waitingForResult = false;
		closeButton.enabled = true;
		
		PersistedDataManager.instance.RecordLifePacksPurchase();
		PersistedDataManager.instance.SaveImmediate(true);
		
		// Remove purchase dialog automatically when purchasing through coins
		if (SharedManagers.transactionDecider.PreferCoins())
		{
			Destroy(this.gameObject);
			return;
		}
	}
	
	/// <summary>
	/// Deferred is recorded and saved like a finished purchase, but grants no lives here.
	/// </summary>
	void OnPaymentDidDefer(string details) {
		PDebug.Log("Payment deferred");		
		int amount = SharedManagers.transactionManager.TryGetCatalogItemPriceInCents(StoreItemID.MoreLives);
		
        MetricsManager.SendPELBERIXCustomEvents("2641",
                                 telemetryLocation,
                                 "IAP_PURCHASE",
                                 "IAP_DEFERRED",
                                 "more_lives_5",
                                 "",
                                 "");

		
				
		PDebug.Log("telemetry call: purchase deferred at the App Store step");
		
		
		
		PersistedDataManager.instance.RecordLifePacksPurchase();
		
		ShowResultText(PurchaseDeferredText);
		_haveResult = true;
		_waitingForResult = false;
		closeButton.enabled = true;
		
		PersistedDataManager.instance.SaveImmediate(true);
	}
	

	/// <summary>
	/// When logged in, the friend selector opens. When not logged in and a login prefab exists, a
	/// login dialog opens and the method returns early. Otherwise it falls through to the log line.
	/// </summary>
	public void OnAskFriendsButtonRelease() {

		FacebookManager fb = SharedManagers.facebookManager;
		
		if(fb.IsFBLoggedIn())
		{
            MetricsManager.SendPELBERIXCustomEvents("2647", 
                         telemetryLocation, 
                         "SHOW");
    
            // Copernicus telemetry
            MetricsManager.telemetry_rloc = telemetryLocation;
            MetricsManager.telemetry_revt = "SHOW";
            MetricsManager.telemetry_rsvt = "";
            MetricsManager.telemetry_rslt = "";
            MetricsManager.telemetry_rtyp = "";
            MetricsManager.telemetry_rqid = "";
            MetricsManager.telemetry_rqrid = "";
            MetricsManager.SendCopernicusSocialData();
			
			MessageManager.instance.ShowFriendSelector(MessageData.RequestType.RequestLife, "AskForHelpDialogTitle", "2647", telemetryLocation, true, 0);
		}
		else
		{
			if (facebookDialogPrefab != null)
			{
				GameObject dialogObj = (GameObject)Instantiate(facebookDialogPrefab);
				GUIFacebookLoginDialog dialog = dialogObj.GetComponent<GUIFacebookLoginDialog>();
				dialog.telemetryLocation = "LIFEBANK";
				return;
			}
		}
		
		PDebug.Log("player begged for 1 Life");
	}
	
	static void AddLives_Static() {
		LifeManager.instance.AddLives(LifeManager.CalculateMaxLives());
	}
	
	/// <summary>
	/// Both callers pass close as false, so the dialog stays open after granting lives.
	/// </summary>
	void AddLives(int deltaLives, bool close) {
		LifeManager.instance.AddLives(deltaLives);

		if (OnLivesAdded != null)
		{
			OnLivesAdded();
		}

		if (close)
		{
			Destroy(this.gameObject);
		}
	}
	
	/// <summary>
	/// Ignored while a money purchase is pending. Closing before any outcome counts as declining
	/// the purchase. Destroy takes effect after this frame, so the metric still sends.
	/// </summary>
	public void OnCloseButtonRelease()
	{
		if(!_waitingForResult)
		{
			Destroy(this.gameObject);
			
			if(!_haveResult)
			{
				SendPurchasedCancelMetrics();
			}
		}
	}
	
	void SendPurchasedCancelMetrics() {
		
		int amount = SharedManagers.transactionManager.TryGetCatalogItemPriceInCents(StoreItemID.MoreLives);
		
        MetricsManager.SendPELBERIXCustomEvents("2641",
                                 telemetryLocation,
                                 "IAP_PURCHASE",
                                 "IAP_CANCEL",
                                 "more_lives_5",
                                 "",
                                 "");

		
		PDebug.Log("telemetry call: player declines the purchase option");
	}
	
        /// <summary>
        /// Example: with 3 lives, a maximum of 5 and no purchase pending, the countdown and ask
        /// button show but the buy button stays hidden, since it needs 0 lives or fewer. At the
        /// maximum, showFullLifeTimer stays false and all of them hide.
        /// </summary>
        void OnUpdateUI()
        {
            LifeManager lifeManager = LifeManager.instance;
            int currentLives = lifeManager.GetLifeCount();
            bool showFullLifeTimer = false;
            
            // Update title/countdown
            if (currentLives < LifeManager.CalculateMaxLives())
            {
                showFullLifeTimer = !_waitingForResult && !_haveResult;
                
                nextLifeTime.text = showFullLifeTimer ? 
                    lifeManager.GetTimeUntilNextLifeString() : 
                    String.Empty;
                
                titleText.text = _localizedGetMoreLivesText;
            }
            else
            {
                titleText.text = _localizedMaxLivesText;
                
                // At full lives the title label is pinned to the top and grows in height to fit
                // the longer max-lives text.
                titleText.pivot = UIWidget.Pivot.Top;
                
                titleText.overflowMethod = UILabel.Overflow.ResizeHeight;
            }
            
            // More lives button
            timeToNextLife.gameObject.SetActive(showFullLifeTimer);
            nextLifeTime.gameObject.SetActive(showFullLifeTimer);
            moreLivesButton.SetActive(showFullLifeTimer && (currentLives <= 0));
            
            // Friend prompts
            askButton.SetActive(showFullLifeTimer);
            if(SharedManagers.facebookManager.IsFBLoggedIn())
            {
                signInText.SetActive(false);
            }
            else
            {
                signInText.SetActive(true);
            }
        }
	
	public void OnNotifcationCheckboxToggle()
	{
		// Stores under the key Start reads, then has LifeManager refresh its local notification.
		Preferences.SetPreference("Get full lives notifications", livesNotificationCheckbox.value);
		
		LifeManager.instance.UpdateLocalNotification();
	}
}
