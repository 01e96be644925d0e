/*
 * Runs in-app purchases on top of the NimbleBridge_MTX component. It refreshes and caches the
 * store catalog, starts purchases after a chain of account, network, data and busy checks, and
 * resumes transactions recovered from earlier sessions. A purchase flows PurchaseBundle → bridge
 * PurchaseItem → PurchaseComplete → GrantTransaction → ItemGranted → ItemGrantedCallback →
 * FinalizeTransaction → FinalizeCallback. Failures are routed through the closure stored in
 * _pendingTransactionFailureCallback. The _transactionInProgress flag keeps a new purchase from
 * starting while a purchase or resumed transaction is active. _pendingTransactionGrantCallback
 * decides whether a grant goes to the caller or to GrantItemBySKU.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class TransactionManager : MonoBehaviour
{
    /// <summary>
    /// Localization IDs for the titles and bodies of the native alerts shown on purchase failures
    /// and on completed grants.
    /// </summary>
    private const string ConnectErrorLocalizationID = "TransactionErrorConnectAndroid";
    private const string AccountErrorLocalizationID = "TransactionErrorAccountAndroid";
    private const string InProgressErrorLocalizationID = "TransactionErrorAlreadyInProgress";
    private const string ErrorTitleLocalizationID = "TransactionErrorTitle";
    private const string GenericErrorLocalizationID = "TransactionErrorGeneric";
    private const string PurchaseCompleteStringID = "PurchaseCompleteStringID";

    /// <summary>
    /// Localization keys whose translated text is handed to the caller's failure callback in
    /// PurchaseBundle.
    /// </summary>
    private const string NoNetworkConnectionKey = "NoNetworkConnection";
    private const string DataNotAvailableKey = "MTXDataNotAvailable";
    private const string CouldNotConnectToStoreKey = "CouldNotConnectToStore";
    /// <summary>
    /// Bridge error codes, compared as text against the error code's ToString() in
    /// PendingTransactionFailureCallback, to tell a user cancel or a deferred purchase from a real
    /// failure.
    /// </summary>
    private const string MTX_USER_CANCELED_CODE = "20003";
    private const string MTX_PURCHASE_DEFERRED = "20018";

    /// <summary>
    /// Poll interval, in seconds, while ProcessTransactionsInSequence waits for the previous
    /// recovered transaction to finalize.
    /// </summary>
    private const float MinRecoveredTransactionPeriod = 1.0f;
    /// <summary>
    /// Time budget, in seconds, for the whole recovery run, measured from the start of the
    /// coroutine rather than per transaction.
    /// </summary>
    private const float MaxTimeSpentRecoveringTransactions = 20.0f;
	
    /// <summary>
    /// Set when a purchase or resumed transaction is handed to the bridge and cleared by
    /// OnTransactionFinished; PurchaseBundle rejects new purchases while it is set.
    /// </summary>
    private bool _transactionInProgress;
	
    /// <summary>
    /// Keeps HandleRecoveredTransactions from scheduling a second recovery run while one is waiting
    /// or running; cleared when a resumed transaction finalizes or the time budget runs out.
    /// </summary>
    private bool _recoveryIsPending;

	/// <summary>
	/// Grant action for the current purchase; nulled during recovery, which makes GrantTransaction
	/// fall back to GrantItemBySKU and makes ItemGrantedCallback show its own completion alert.
	/// </summary>
	private Action _pendingTransactionGrantCallback;
	/// <summary>
	/// Closure built by PendingTransactionFailureCallback for the current purchase, invoked by
	/// PurchaseComplete when the transaction carries an error.
	/// </summary>
	private Action<NimbleBridge_Error> _pendingTransactionFailureCallback;
    /// <summary>
    /// Catalog snapshot read in OnLevelWasLoaded; while it is null the TryGet lookups return null
    /// or 0.
    /// </summary>
    private NimbleBridge_MTXCatalogItem[] _catalogItems;
    /// <summary>
    /// True from the moment a catalog refresh is requested until MTXNotificationCallback runs; the
    /// recovery readiness test waits while it is set.
    /// </summary>
    private bool _catalogRefreshInProgress;
   
	/// <summary>
	/// Seconds to hold a grant before delivering it; above zero it also shows debug alerts before
	/// and at the grant.
	/// </summary>
	public static float grantDelay = 0;
	
    /// <summary>
    /// Requests a catalog refresh, takes a first catalog snapshot and recovery check through
    /// OnLevelWasLoaded(-1), then registers HandleRecoveredTransactions for later recovery
    /// notifications.
    /// </summary>
    private void Awake()
    {
        ShowCatalog();
        OnLevelWasLoaded(-1);
        RegisterTransactionRecoveryHandler();
    }

    /// <summary>
    /// Unity scene-load message, also called once from Awake; the index is unused. Each load
    /// re-reads the catalog and rechecks for recovered transactions.
    /// </summary>
    private void OnLevelWasLoaded( int unityLevelIndex )
    {
		_catalogItems = NimbleBridge_MTX.GetComponent().GetAvailableCatalogItems();
        HandleRecoveredTransactions(String.Empty, null, null);
    }

    private void RegisterTransactionRecoveryHandler()
    {
        var listener = new NimbleBridge_NotificationListener(HandleRecoveredTransactions);
        NimbleBridge_NotificationCenter.RegisterListener("nimble.notification.mtx.transactionsrecovered", listener);
    }

    /// <summary>
    /// Serves both the direct call from OnLevelWasLoaded and the recovery notification, so its
    /// parameters are ignored. When recovered transactions exist and no run is pending, it defers
    /// processing until game and store are ready.
    /// </summary>
    private void HandleRecoveredTransactions(string name, Dictionary<string, object> userData, NimbleBridge_NotificationListener listener)
    {
		var transactions = NimbleBridge_MTX.GetComponent().GetRecoveredTransactions();
        PDebug.Log("PeggleMTX: Checking for recoverable transactions: " + transactions.Length + " found");

        if (transactions.Length > 0 && !_recoveryIsPending)
        {
            _recoveryIsPending = true;

            // The first lambda starts the sequential processing; the second is the readiness test
            // handed to InvokeWhenConditionIsTrue.
            this.InvokeWhenConditionIsTrue(
                () =>
                {
                    StartCoroutine(ProcessTransactionsInSequence(transactions));
                },
                () =>
                {
                    // Ready if the meta map is initialized, or if the in-level Managers exist with
                    // an initialized board. InstanceInitialized is tested first because the
                    // Managers accessors dereference the static instance.
                    var managersReady = MetaMapManager.IsInitialized() || (Managers.InstanceInitialized() && Managers.boardManager != null && Managers.boardManager.IsInitialized());
                    var bundlesAvailable = SharedManagers.mtxBundleManager.AreBundlesAvailable();
                    if (!bundlesAvailable)
                    {
                        PDebug.Log("PeggleMTX Recovery: waiting on bundle availability to start recovery");
                    }
                    // Also requires no catalog refresh in flight and the catalog manager reporting
                    // ReadyForSale.
                    return managersReady && bundlesAvailable && !_catalogRefreshInProgress && SharedManagers.catalogManager.ReadyForSale();
                }
            );
        }
    }

    /// <summary>
    /// Resumes recovered transactions one at a time. Each resume after the first waits, polling
    /// every MinRecoveredTransactionPeriod seconds, until the previous one's finalize callback sets
    /// finalizeCalled. The lambda captures that local, so its write is seen by the loop. The
    /// coroutine ends right after resuming the last transaction without waiting for its finalize.
    /// </summary>
    private IEnumerator ProcessTransactionsInSequence(NimbleBridge_MTXTransaction[] transactions)
    {
        // Starts true so the first transaction is resumed without waiting.
        bool finalizeCalled = true;
        float startTime = Time.time;

        foreach (NimbleBridge_MTXTransaction transaction in transactions)
        {
            while (!finalizeCalled)
            {
                // Elapsed time counts from startTime, so a wait that pushes the whole run past 20
                // seconds aborts it, clears both flags and leaves the remaining transactions
                // unresumed in this run.
                if ((Time.time - startTime) > MaxTimeSpentRecoveringTransactions)
                {
                    PDebug.LogError("PeggleMTXAsync: Max time to recover transactions exceeded");
                    _transactionInProgress = false;
                    _recoveryIsPending = false;
                    yield break;
                }

                yield return new WaitForSeconds(MinRecoveredTransactionPeriod);
            }

            // nullify pending transaction callback so we use our default grant callback when resuming
            _pendingTransactionGrantCallback = null;

            // Wraps FinalizeCallback to also release the busy and recovery flags and unblock the
            // loop for the next transaction.
            MTXTransactionCallback lockingFinalizeCallback = ( NimbleBridge_MTXTransaction trx ) =>
            {
                PDebug.Log("PeggleMTXAsync: Trying to finalize");
                _transactionInProgress = false;
                _recoveryIsPending = false;
                FinalizeCallback( trx );
                finalizeCalled = true;
                PDebug.Log("PeggleMTXAsync: Async transaction finalized");
            };

            PDebug.Log("PeggleMTXAsync: Recovering transaction for sku " + transaction.GetItemSku() + " in state " + transaction.GetTransactionState());
            // The resume gets the regular receipt, completion and item-granted handlers, so a
            // recovered transaction follows the same grant path as a live purchase.
            NimbleBridge_MTX.GetComponent().ResumeTransaction(transaction.GetTransactionId(), ReceiptCallback, PurchaseComplete, ItemGrantedCallback, lockingFinalizeCallback);
            _transactionInProgress = true;

            // Cleared after the resume call, so the next loop iteration waits for this
            // transaction's finalize.
            finalizeCalled = false;
        }
    }

    private string GetLocalizedText(string key)
    {
        return SharedManagers.localizationManager.GetLocalizedString( key );
    }

    /// <summary>
    /// Fallback grant used when no caller grant action is pending: resolves the SKU to a bundle and
    /// grants its contents through the boost manager. A missing bundle or boost manager is only
    /// logged. Any exception is caught and logged, so GrantTransaction still goes on to report the
    /// item as granted.
    /// </summary>
    public void GrantItemBySKU(string sku)
    {
        PDebug.Log("Granting item(s) for sku " + sku);

        try
        {
            MTXBundle bundle = SharedManagers.mtxBundleManager.GetMTXBundleForSKU(sku);

            if (SharedManagers.boostManager != null && bundle != null)
            {
                SharedManagers.boostManager.GrantBundleContents(bundle, null);
            }
            else
            {
                if (bundle == null)
                {
                    PDebug.Log("Bundle was null for SKU " + sku);
                }

                if (SharedManagers.boostManager == null)
                {
                    PDebug.Log("BoostManager was null for SKU " + sku);
                }
            }
        }
        catch (Exception)
        {
            PDebug.LogError("PeggleMTX: Error granting bundle contents");
        }
    }

    /// <summary>
    /// Listener for the catalog-refresh-finished notification. It marks the store catalog ready
    /// only when userInfo is present, has no "error" key and the bridge lists at least one item. It
    /// clears the refresh flag whatever the result, so a failed refresh does not hold back
    /// recovery.
    /// </summary>
    private void MTXNotificationCallback(string name, Dictionary<string, object> userInfo, NimbleBridge_NotificationListener listener)
    {
        PDebug.Log("MTXNotificationCallback >>> Name: " + name);

        if (userInfo == null)
        {
            PDebug.Log("MTXNotificationCallback >>> userInfo is NULL");
        }
        else
        {
            PDebug.Log("MTXNotificationCallback >>> userInfo: " + userInfo.Count + " entries");

            foreach (KeyValuePair<string, object> pair in userInfo)
            {
                PDebug.Log("MTXNotificationCallback >>> userInfo Key: " + pair.Key);
                PDebug.Log("MTXNotificationCallback >>> userInfo Value: " + pair.Value);
            }
        }

		// This fresh list only feeds the readiness check; _catalogItems itself is replaced only in
		// OnLevelWasLoaded.
		NimbleBridge_MTXCatalogItem[] availableCatalogItems = NimbleBridge_MTX.GetComponent().GetAvailableCatalogItems();

		if (userInfo != null && !userInfo.ContainsKey("error")) 
		{
		    if (availableCatalogItems != null && availableCatalogItems.Length > 0)
		    {
				//Set the catalog is ready flag to true so purchases will go through.
				SharedManagers.catalogManager.StoreCatalogIsReady(true);
		    }
		}
	
        _catalogRefreshInProgress = false;		
    }

    /// <summary>
    /// The flag is set before the refresh request so the recovery readiness test waits until
    /// MTXNotificationCallback clears it.
    /// </summary>
    private void ShowCatalog()
    {
        _catalogRefreshInProgress = true;
        var notificationListener = new NimbleBridge_NotificationListener(MTXNotificationCallback);
        NimbleBridge_NotificationCenter.RegisterListener("nimble.notification.mtx.refreshcatalogfinished", notificationListener);
        PDebug.Log("Triggering catalog refresh");

		NimbleBridge_MTX.GetComponent().RefreshAvailableCatalogItems();
    }

    /// <summary>
    /// On resume from pause (pauseStatus false), requests another refresh; the listener registered
    /// in ShowCatalog clears the flag on the refresh-finished notification.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        if (!pauseStatus)
        {
            _catalogRefreshInProgress = true;
			NimbleBridge_MTX.GetComponent().RefreshAvailableCatalogItems();
        }
    }

    private void SetupMockData()
    {
    }
	
    /// <summary>
    /// Resets per-purchase state; called on an immediate start failure, from the failure closure,
    /// and from FinalizeCallback.
    /// </summary>
    private void OnTransactionFinished()
	{
		PDebug.Log("PeggleMTX: OnTransactionFinished");
        _transactionInProgress = false;
        _pendingTransactionGrantCallback = null;
        _pendingTransactionFailureCallback = null;
    }

    private IEnumerator FakePurchaseCoroutine( Action grantItemCallback, Action<string> failureCallback, Action<string> cancelCallback )
    {
        float endTime = Time.realtimeSinceStartup + 5;
        while (Time.realtimeSinceStartup < endTime)
        {
            yield return null;
        }

        grantItemCallback();
    }

    /// <summary>
    /// Resolves a catalog product ID to an SKU using its current sale state and hands off to
    /// PurchaseBundle. An unknown ID calls the failure callback with a fixed message and starts
    /// nothing.
    /// </summary>
    public void PurchaseItem( string productIdentifier, Action grantItemCallback, Action<string> failureCallback = null, Action<string> cancelCallback = null, Action<string> deferCallback = null )
    {
        IACProduct product = SharedManagers.catalogManager.GetProduct( productIdentifier );
        if (product == null)
        {
            PDebug.LogError("No product defined for id " + productIdentifier + ", auto-failing");
            if (failureCallback != null)
            {
                failureCallback("Data is not available");
            }
            return;
        }
        
        bool isOnSale = product.IsOnSale();
        string skuIdentifier = product.GetSkuIdentifier(false, isOnSale);
        PurchaseBundle( skuIdentifier, grantItemCallback, failureCallback, cancelCallback, deferCallback );
    }

    /// <summary>
    /// Starts a purchase after four guards, checked in order: on Android a device account must
    /// exist, the network must be up, environment data must be available, and no other transaction
    /// may be active. Each failed guard calls failureCallback, if given, and returns; the account
    /// and busy guards also show a native alert.
    /// </summary>
    public void PurchaseBundle( string sku, Action grantItemCallback, Action<string> failureCallback = null, Action<string> cancelCallback = null, Action<string> deferredCallback = null )
    {
        IPlatform platform = Platform.GetPlatform();
        var platformAndroid = (platform as AndroidPlatform);
        if (platformAndroid != null && !platformAndroid.DeviceHasGoogleAccount())
        {
            NativeAlertHelper.ShowNativeAlert(
                SharedManagers.localizationManager.GetLocalizedString(ErrorTitleLocalizationID),
                SharedManagers.localizationManager.GetLocalizedString(AccountErrorLocalizationID), gameObject
                );

            if (failureCallback != null)
            {
                failureCallback("Can't locate valid account.");
            }
            return;
        }

        if (!NetworkHelper.CheckForActiveNetworkConnection(gameObject))
        {
            PDebug.Log("********************* Nimble Network> Network is currently down.");

            if (failureCallback != null)
            {
                failureCallback( GetLocalizedText( NoNetworkConnectionKey ) );
            }
            return;
        }

        PDebug.Log("********************* PeggleMTX Attempting to purchase SKU: " + sku);

        if (!NimbleBridge_SynergyEnvironment.GetComponent().IsDataAvailable())
        {
            PDebug.Log("********************* Nimble SynergyEnvironment> IsDataAvailable() returns FALSE");
            if (failureCallback != null)
            {
                failureCallback( GetLocalizedText( DataNotAvailableKey ) );
            }
            return;
        }

        PDebug.Log("********************* Nimble SynergyEnvironment> IsDataAvailable() returns TRUE");

        if (_transactionInProgress)
        {
            PDebug.LogError("Trying to begin transaction when another transaction is already in progress");
            NativeAlertHelper.ShowNativeAlert(
                SharedManagers.localizationManager.GetLocalizedString(ErrorTitleLocalizationID),
                SharedManagers.localizationManager.GetLocalizedString(InProgressErrorLocalizationID), gameObject
                );
            if (failureCallback != null)
            {
                failureCallback( GetLocalizedText( InProgressErrorLocalizationID ) );
            }
            return;
        }

    	// grantItemCallback must be non-null, though that only matters when GrantTransaction
    	// invokes this wrapper at grant time.
    	_pendingTransactionGrantCallback = new Action( () => grantItemCallback() );

        _pendingTransactionFailureCallback = PendingTransactionFailureCallback(failureCallback, cancelCallback, deferredCallback);

		// Set before calling the bridge so any PurchaseBundle call made meanwhile is rejected by
		// the busy guard.
		_transactionInProgress = true;
		
		// Only the receipt and completion handlers are passed here; granting and finalizing are
		// chained from PurchaseComplete.
		NimbleBridge_Error error = NimbleBridge_MTX.GetComponent().PurchaseItem( sku, ReceiptCallback, PurchaseComplete );
        if (error.IsNull())
		{
		    PDebug.Log("PeggleMTX: Transaction started for " + sku);
		}
		else
		{
		    PDebug.Log("PeggleMTX: Error beginning transaction: Nimble error " + error.GetCode() + " : " + error.GetReason());
		    // A start error releases the busy flag and clears the stored callbacks before alerting
		    // and reporting failure.
		    OnTransactionFinished();
		    NativeAlertHelper.ShowNativeAlert(
                SharedManagers.localizationManager.GetLocalizedString(ErrorTitleLocalizationID),
                SharedManagers.localizationManager.GetLocalizedString(ConnectErrorLocalizationID), gameObject
                );
		    if (failureCallback != null)
		    {
		        failureCallback( GetLocalizedText( CouldNotConnectToStoreKey ) );
		    }
		}
    }

    /// <summary>
    /// Builds the failure closure for one purchase. A cancel goes to cancelCallback, a deferral to
    /// deferredCallback or a log, and anything else to failureCallback plus a generic alert. A
    /// cancel with no cancelCallback falls to failureCallback but still shows no alert. For
    /// example, the cancel code with only failureCallback given yields "MTX error 20003 :
    /// &lt;reason&gt;". Every path, deferral included, ends in OnTransactionFinished.
    /// </summary>
    private Action<NimbleBridge_Error> PendingTransactionFailureCallback(Action<string> failureCallback, Action<string> cancelCallback, Action<string> deferredCallback)
    {
        return ( NimbleBridge_Error err ) =>
        {
            var isCancel = err.GetCode().ToString() == MTX_USER_CANCELED_CODE;
            var isDeferred = err.GetCode().ToString() == MTX_PURCHASE_DEFERRED;

            if (isCancel && cancelCallback != null)
            {
                cancelCallback("Canceled MTX " + err.GetCode() + " : " + err.GetReason());
            }
            else if (isDeferred)
            {
                if (deferredCallback != null)
                {
                    deferredCallback("Transaction deferred");
                }
                else
                {
                    PDebug.Log("PeggleMTX: Transaction deferred, item will be granted once the purchase completes");
                }
            }
            else if (failureCallback != null)
            {
                failureCallback("MTX error " + err.GetCode() + " : " + err.GetReason());
            }

            if (!isCancel && !isDeferred)
            {
                Dictionary<string, string> substitutions = new Dictionary<string, string>( 2 );
                substitutions["{ERROR_CODE}"] = err.GetCode().ToString();
                substitutions["{ERROR_DESC}"] = err.GetReason();
                NativeAlertHelper.ShowNativeAlert(
                    SharedManagers.localizationManager.GetLocalizedString(ErrorTitleLocalizationID), 
                    SharedManagers.localizationManager.GetLocalizedString(GenericErrorLocalizationID, substitutions), 
                    gameObject
                );
            }
            
            OnTransactionFinished();
        };
    }

    private void _nullCallback( string ignore ) {}

    /// <summary>
    /// Receipt handler for purchases and resumes; only logs the SKU.
    /// </summary>
    public void ReceiptCallback( NimbleBridge_MTXTransaction transaction )
    {
        PDebug.Log("PeggleMTX: Unverified receipt callback for sku " + transaction.GetItemSku());
    }

    /// <summary>
    /// Bridge completion handler: a transaction without error goes on to granting. An errored one
    /// is finalized right away and reported through the pending failure closure, if one is stored.
    /// </summary>
    private void PurchaseComplete( NimbleBridge_MTXTransaction transaction )
    {
		PDebug.Log("PeggleMTX: Purchase complete callback");
    	if ( transaction.GetError().IsNull() )
        {
			GrantTransaction( transaction );
        }
        else
        {
            transaction.GetTransactionState();
			PDebug.Log("PeggleMTX: Error processing transaction: " + transaction.GetError().GetType() + ", " + transaction.GetError().GetCause() + ", " + transaction.GetError().GetReason());
			NimbleBridge_MTX.GetComponent().FinalizeTransaction(transaction.GetTransactionId(), FinalizeCallback);
			
            if (_pendingTransactionFailureCallback != null)
            {
                _pendingTransactionFailureCallback(transaction.GetError());
            }
        }
    }

    /// <summary>
    /// Grants the purchased item after grantDelay seconds via InvokeAsync. Then it tells the bridge
    /// the item was granted as a consumable, passing ItemGrantedCallback for the next step.
    /// </summary>
    private void GrantTransaction( NimbleBridge_MTXTransaction transaction )
	{
        string sku = transaction.GetItemSku();

        PDebug.Log("PeggleMTX: will grant item in " + grantDelay + " seconds");
        
        if (grantDelay > 0) 
        {
            NativeAlertHelper.ShowNativeAlert("PeggleMTX - Debug", 
                "Will grant item in " + grantDelay + " seconds, kill app now to test Nimble recovery flow, kill/delete to test Apple recovery", gameObject);
        }

        SharedManagers.transactionManager.InvokeAsync(grantDelay, () =>
        {
            PDebug.Log("Attempting to grant transaction for SKU " + sku);

            // A live purchase uses the caller's grant action; a recovered transaction has none and
            // is granted by SKU.
            if (_pendingTransactionGrantCallback != null)
            {
                PDebug.Log("Granting item with SKU " + sku);
                _pendingTransactionGrantCallback();
            }
            else
            {
                GrantItemBySKU(sku);
            }
            
            if (grantDelay > 0) 
            {
                NativeAlertHelper.ShowNativeAlert("PeggleMTX - Debug", 
                    "Granting item with SKU " + sku + " now", gameObject);
            }

			NimbleBridge_MTX.GetComponent().ItemGranted(transaction.GetTransactionId(), NimbleBridge_MTXCatalogItem.Type.CONSUMABLE, SharedManagers.transactionManager.ItemGrantedCallback);
        });
	}

    /// <summary>
    /// Runs after the bridge records the grant and finalizes the transaction, whose
    /// FinalizeCallback clears the busy state. When no caller grant action is pending, as in
    /// recovery, it shows a purchase-complete alert itself.
    /// </summary>
    private void ItemGrantedCallback( NimbleBridge_MTXTransaction transaction )
    {
        PDebug.Log("Item granted callback");
        NimbleBridge_MTX.GetComponent().FinalizeTransaction( transaction.GetTransactionId(), FinalizeCallback );

        if (_pendingTransactionGrantCallback == null)
        {
            // Episode store purchases have no pending callbacks and need an alert on finish
            string purchaseCompleteString = SharedManagers.localizationManager.GetLocalizedString(PurchaseCompleteStringID);
            string purchaseCompleteDescription = GetDeferredCallbackDescriptionForSKU(transaction.GetItemSku());
            // Without a deferred grant message, falls back to "<purchase complete text>: <catalog
            // title>". The loop does not stop at a match, so the last matching item wins; with no
            // match the description stays empty.
            if (purchaseCompleteDescription == null || purchaseCompleteDescription == string.Empty)
            {
                foreach (NimbleBridge_MTXCatalogItem item in _catalogItems)
                {
                    // Check if this product is the correct product associated with the grabbed transaction
                    if (transaction.GetItemSku() == item.GetSku())
                    {
                        // Success
                        purchaseCompleteDescription = purchaseCompleteString + ": " + item.GetTitle();
                    }
                }
            }

            PDebug.Log(purchaseCompleteDescription);

            NativeAlertHelper.ShowNativeAlert(
                purchaseCompleteString,
                purchaseCompleteDescription,
                gameObject
            );
        }
    }

    /// <summary>
    /// Returns the deferred-grant message of the bundle mapped to the SKU.
    /// </summary>
    private string GetDeferredCallbackDescriptionForSKU(string sku)
    {
        MTXBundle mtxBundle = SharedManagers.mtxBundleManager.GetMTXBundleForSKU(sku);
        return mtxBundle.GetDeferredGrantMessage();
    }

    /// <summary>
    /// Shared finalize handler for purchases and errors; releases the busy state and the stored
    /// callbacks.
    /// </summary>
    private void FinalizeCallback( NimbleBridge_MTXTransaction transaction )
    {
        PDebug.Log("PeggleMTX: Transaction finalized");

        OnTransactionFinished();
        _transactionInProgress = false;
    }

    /// <summary>
    /// True while a purchase or resumed transaction is active, that is, while PurchaseBundle would
    /// refuse to start another.
    /// </summary>
    public bool IsTransactionInProgress()
    {
        return _transactionInProgress;
    }

    /// <summary>
    /// Title, description and price lookups work the same way. The StoreItemID overloads map the
    /// item to its single-item bundle and delegate. The bundle overloads scan _catalogItems for the
    /// first item with the bundle's SKU. Before the first snapshot, or with no match, text lookups
    /// return null and price lookups 0.
    /// </summary>
    public string TryGetCatalogItemTitle(StoreItemID storeItemID)
    {
        if (_catalogItems != null)
        {
            var bundle = SharedManagers.mtxBundleManager.GetSingleItemMTXBundle(storeItemID);
            return TryGetCatalogItemTitle(bundle);
        }
        return null;
    }
    public string TryGetCatalogItemTitle(MTXBundle bundle)
    {
        if (_catalogItems != null && bundle != null)
        {
            string sku = bundle.sku;

            NimbleBridge_MTXCatalogItem[] items = _catalogItems;

            int arrayLen = items.Length;
            for (int i = 0; i < arrayLen; ++i)
            {
                NimbleBridge_MTXCatalogItem item = items[i];
                if (sku == item.GetSku())
                {
                    return item.GetTitle();
                }
            }
        }
        return null;
    }

    public string TryGetCatalogItemDescription(StoreItemID storeItemID)
    {
        if (_catalogItems != null)
        {
            var bundle = SharedManagers.mtxBundleManager.GetSingleItemMTXBundle(storeItemID);
            return TryGetCatalogItemDescription(bundle);
        }
        return null;
    }

    public string TryGetCatalogItemDescription(MTXBundle bundle)
    {
        if (_catalogItems != null && bundle != null)
        {
            string sku = bundle.sku;

            NimbleBridge_MTXCatalogItem[] items = _catalogItems;

            int arrayLen = items.Length;
            for (int i = 0; i < arrayLen; ++i)
            {
                NimbleBridge_MTXCatalogItem item = items[i];
                if (sku == item.GetSku())
                {
                    return item.GetDescription();
                }
            }
        }
        return null;
    }

    public float TryGetCatalogItemPrice(StoreItemID storeItemID)
    {
        if (_catalogItems != null)
        {
            var bundle = SharedManagers.mtxBundleManager.GetSingleItemMTXBundle(storeItemID);
            return TryGetCatalogItemPrice(bundle);
        }
        return 0.0f;
    }

    /// <summary>
    /// Returns the store's formatted price text, or null when there is no catalog, no bundle or no
    /// matching SKU.
    /// </summary>
    public string TryGetCatalogItemPriceWithCurrencyAndFormat(MTXBundle bundle)
    {
        if (_catalogItems != null && bundle != null)
        {
            string sku = bundle.sku;

            NimbleBridge_MTXCatalogItem[] items = _catalogItems;

            int arrayLen = items.Length;
            for (int i = 0; i < arrayLen; ++i)
            {
                NimbleBridge_MTXCatalogItem item = items[i];
                if (sku == item.GetSku())
                {
                    return item.GetPriceWithCurrencyAndFormat();
                }
            }
        }
        return null;
    }

    public float TryGetCatalogItemPrice(MTXBundle bundle)
    {
        if (_catalogItems != null && bundle != null)
        {
            string sku = bundle.sku;

            NimbleBridge_MTXCatalogItem[] items = _catalogItems;

            int arrayLen = items.Length;
            for (int i = 0; i < arrayLen; ++i)
            {
                NimbleBridge_MTXCatalogItem item = items[i];
                if (sku == item.GetSku())
                {
                    return item.GetPriceDecimal();
                }
            }
        }
        return 0.0f;
    }

    /// <summary>
    /// Converts the decimal price to cents by truncation: a scaled price of 199.5 yields 199, and
    /// an unknown price yields 0.
    /// </summary>
    public int TryGetCatalogItemPriceInCents(StoreItemID storeItemID)
    {
        return (int)(TryGetCatalogItemPrice(storeItemID) * 100.0f);
    }

    public int TryGetCatalogItemPriceInCents(MTXBundle bundle)
    {
        return (int)(TryGetCatalogItemPrice(bundle) * 100.0f);
    }
    
    /// <summary>
    /// Reads the coin price from the catalog manager's product rather than the store catalog, so it
    /// does not depend on _catalogItems; the float price is truncated to an int.
    /// </summary>
    public int TryGetCatalogItemPriceInCoins(StoreItemID storeItemID)
    {
        MTXBundle bundleId = SharedManagers.mtxBundleManager.GetSingleItemMTXBundle(storeItemID);
        var product = SharedManagers.catalogManager.GetProduct(bundleId.bundleID);
        return (int)product.GetPrice(true, product.IsOnSale());
    }
}
