using UnityEngine;
using System;

/// Handle access to and awarding of the boosts for the current session
/// Boosts get automatically hooked into the game at various point by using the Action system.
public class BoostManager : MonoBehaviour
{
	/// <summary>
	/// Inventory keys are BoostType.ToString() under this category, so renaming an enum member
	/// leaves its stored count behind.
	/// </summary>
	public const string BoostInventoryCategory = "Boosts";

	/// <summary>
	/// Used by the three-argument GrantBoosts overload.
	/// </summary>
	public const int AddBoostsAmount = 3; // = additional amount one gains if purchased.

	//Telemetry
	[NonSerialized]
	public string telemetryLocation = "IN_SESSION";
	/// <summary>
	/// Shared across calls: dialog and purchase callbacks report whichever name GetMoreBoosts or
	/// GrantBoosts set last.
	/// </summary>
	private string telemetry_BoostName;	//Name of the boost, for telemetry.

	
	/// <summary>
	/// The boosts. Populated by the editor. Access this via the 
	/// indexers to make sure to get the correct one
	/// </summary>
	public Boost[] boosts;
	
	/// <summary>
	/// Dialog prefabs.
	/// </summary>
	public GameObject purchaseConfirmationDialogPrefab;
	public GameObject rewardGrantedDialogPrefab;
	
	/// <summary>
	/// True when showing a modal dialog, so that we don't show more than one.
	/// </summary>
	private bool _dialogActive;

	
	// Events
	public event Action<Boost.BoostType> OnBoostActivated;
	public event Action<Boost.BoostType> OnBoostDeactivated;
	public event Action<Boost.BoostType> OnBoostInventoryChanged;
	
	private void Awake()
	{
		SharedManagers.OnBoardManagerStart += HandleOnBoardManagerStart;
		UpsightManager.unlockedRewardEvent += OnUpsightRewardUnlocked;
	}
	
	/// <summary>
	/// Removes the handlers from the static events so a destroyed manager is not called back.
	/// </summary>
	void OnDestroy()
	{
		SharedManagers.OnBoardManagerStart -= HandleOnBoardManagerStart;
		UpsightManager.unlockedRewardEvent -= OnUpsightRewardUnlocked;
	}
	
	void HandleOnBoardManagerStart()
	{
		// Cleared at each board start, so a dialog flag left over from an earlier board no longer
		// blocks purchases.
		_dialogActive = false;
		
		AddSeededBoosts();
	}

	// Saves if seeded boosts were added.
	public void AddSeededBoosts()
	{
		bool addedSeededBoost = false;
		foreach (var thisBoost in boosts)
		{
			// The |= operator still calls SeedBoost on every boost; a short-circuit || would skip
			// the rest after the first true.
			addedSeededBoost |= thisBoost.SeedBoost();
		}
		if (addedSeededBoost)
		{
			// Saves at most once, and only when something was seeded.
			PersistedDataManager.instance.Save();
		}
	}

	public void DeactivateAllBoosts()
	{
		// Iterates enum values, not the boosts array, so every value except Unknown must have an
		// entry in boosts. Each boost whose CanDeactivate is true gets one unit refunded.
		var boostTypes = Enum.GetValues(typeof(Boost.BoostType));
		foreach (var boostType in boostTypes)
		{
			var boost = (Boost.BoostType)boostType;
			
			if (boost != Boost.BoostType.Unknown)
			{
				DeactivateBoost(boost);
			}
		}
	}
	
	/// <summary>
	/// Returns whether or not the specified boost is unlocked
	/// </summary>
	/// <returns>true/false if the boost is unlocked</returns>
	/// <param name="boostType">The boost type</param>
	public bool IsBoostUnlocked(Boost.BoostType boostType)
	{
		// boosts must be ordered so that each index equals the enum's integer value. A reordered
		// array returns the wrong boost, and a short one throws.
		var boost = boosts[(int)boostType];
		return boost.IsUnlocked();
	}

	/// <summary>
	/// Returns whether or not the specified boost can activate
	/// </summary>
	/// <returns>true/false if the boost can activate</returns>
	/// <param name="boostType">The boost type</param>
	public bool CanActivateBoost(Boost.BoostType boostType)
	{
		var boost = boosts[(int)boostType];
		return boost.CanActivate();
	}

	/// <summary>
	/// Activates a boost with the specified boost type.
	/// </summary>
	/// <param name="boostType">The boost type</param>
	public void ActivateBoost(Boost.BoostType boostType)
	{
		var boost = boosts[(int)boostType];
		// Needs both CanActivate and stock; the inner check repeats the stock test.
		if (boost.CanActivate() && GetBoostInventoryCount(boostType) > 0)
		{
			// If you have inventory remove the count and Commit to save
			if (GetBoostInventoryCount(boostType) > 0)
			{
				var persistedData = PersistedDataManager.instance;
				// Stock is taken and saved before Activate runs, so an exception in Activate still
				// consumes the unit.
				persistedData.ModifyInventoryItemCount(BoostInventoryCategory, boostType.ToString (), -1);
				persistedData.IncrementBoostsUsedCount();
				persistedData.Save();
				
				// Activate the boost and let those interested know
				boost.Activate();
				
				if (this.OnBoostActivated != null)
				{
					this.OnBoostActivated(boostType);
				}

				/********** CUSTOM ********************************/		
				var boostTypeString = boostType.ToString();
				MetricsManager.SendEADPCustomEvents("2642", "SINK", string.Empty, boostTypeString, "False", string.Empty, string.Empty);	
				
				PDebug.Log("telemetry call: player used the " + boostTypeString + "boost");
			}
		}
	}

	/// <summary>
	/// Deactivates a boost of the specified boost type.
	/// </summary>
	/// <param name="boostType">The boost type</param>
	public void DeactivateBoost(Boost.BoostType boostType)
	{
		var boost = boosts[(int)boostType];
		if (boost.CanDeactivate())
		{
			var persistedData = PersistedDataManager.instance;
			// Mirrors ActivateBoost by refunding one unit and reducing the used count. No record
			// of a prior activation is consulted.
			persistedData.ModifyInventoryItemCount(BoostInventoryCategory, boostType.ToString (), 1);
			persistedData.DecrementBoostsUsedCount();
			persistedData.Save();
			
			boost.Deactivate();
			
			if (this.OnBoostDeactivated != null)
			{
				this.OnBoostDeactivated(boostType);
			}

			/********** CUSTOM ********************************/		
			var boostTypeString = boostType.ToString();
			MetricsManager.SendEADPCustomEvents("2642", "SOURCE", "DESELECT", boostTypeString, "False", string.Empty, string.Empty);	
			
			PDebug.Log("telemetry call: player deselected the " + boostTypeString + "boost");
		}
	}
	
	/// <summary>
	/// Returns the current inventory count of the specified class of boost
	/// </summary>
	/// <returns>The number of available boosts</returns>
	/// <param name="boostType">the type of boost we are checking</param>
	public static int GetBoostInventoryCount(Boost.BoostType boostType)
	{
		return PersistedDataManager.instance.GetInventoryItemCount(BoostInventoryCategory, boostType.ToString ());
	}

	/// <summary>
	/// Return whether or not the specified boost has been seeded
	/// </summary>
	/// <returns>true if the boost is seeded</returns>
	/// <param name="boostType">the type of boost we are checking</param>
	public static bool GetBoostSeeded(Boost.BoostType boostType)
	{
		return PersistedDataManager.instance.GetInventoryItemSeeded(BoostInventoryCategory, boostType.ToString ());
	}

	/// <summary>
	/// Record that the specified boost has been seeded
	/// </summary>
	/// <param name="boostType">the type of boost we are checking</param>
	public static void RecordBoostSeeded(Boost.BoostType boostType)
	{	
		PersistedDataManager.instance.RecordInventoryItemSeeded(BoostInventoryCategory, boostType.ToString ());
	}

	/// <summary>
	/// Returns whether or not the specified boost has been extraseeded
	/// </summary>
	/// <returns>true if the boost is extraseeded</returns>
	/// <param name="boostType">the type of boost we are checking</param>
	/// <param name="levelDescriptiveName">the level the boost may have been extraseeded for</param>
	public static bool GetBoostExtraSeeded(Boost.BoostType boostType, string levelDescriptiveName)
	{
		return PersistedDataManager.instance.GetInventoryItemExtraSeeded(BoostInventoryCategory, boostType.ToString(), levelDescriptiveName);
	}
	
	/// <summary>
	/// Record that the specified boost has been extraseeded
	/// </summary>
	/// <param name="boostType">the type of boost we are checking</param>
	/// <param name="levelDescriptiveName">levelDescriptiveName the boost was extraseeded for</param>
	public static void RecordBoostExtraSeeded(Boost.BoostType boostType, string levelDescriptiveName)
	{
		PersistedDataManager.instance.RecordInventoryItemExtraSeeded(BoostInventoryCategory, boostType.ToString (), levelDescriptiveName);
	}
	
	/// <summary>
	/// Launch the purchase flow for fetching more boosts
	/// </summary>
	/// <param name='boostType'> The type of boost to grant</param>
	/// <param name='location'>For telemetry</param>
	/// <param name='onCompleteCallback'> Called when the purchase completes (may include purchase confirmation)</param> 
	/// <param name='onErrorCallback'> Called if an error occurs. May be null.</param>
	/// <param name='onCancelCallback'> Called if the dialog is canceled. May be null.</param>
	/// <param name='onDeferCallback'> Called if the purchase is deferred. May be null.</param>
	/// <param name='cancelOnClose'> if true, call onCancelCallback if the dialog is closed with no purchase</param>
	/// <param name="noConfirmationWindow">If true, suppress the confirmation window</param>
	public void GetMoreBoosts(Boost.BoostType boostType, string location, Action onCompleteCallback, Action onErrorCallback, Action onCancelCallback, Action onDeferCallback, bool cancelOnClose = false, bool noConfirmationWindow = false)
	{
		PDebug.Log("Peggle MTX: BoostManager:GetMoreBoosts: " + boostType);
		
		var bundleItemID = Boost.GetStoreItemID(boostType);
		var bundleItem = SharedManagers.mtxBundleManager.GetSingleItemMTXBundle(bundleItemID);
		
		//Send telemetry into EADP
		telemetry_BoostName = boostType.ToString();
		telemetryLocation = location;
		MetricsManager.SendEADPCustomEvents("2641", telemetryLocation, string.Empty, string.Empty, telemetry_BoostName, string.Empty, string.Empty);
				
		// Only one dialog at a time. A second request while one is open returns without calling
		// any callback.
		if (_dialogActive)
			return;

		// With no confirmation dialog, the purchase starts at once with a null dialog and
		// _dialogActive is left untouched.
		if (purchaseConfirmationDialogPrefab == null || noConfirmationWindow)
		{
			DoBoostBundlePurchase(bundleItem, onCompleteCallback, onErrorCallback, onCancelCallback, onDeferCallback, null);
		}
		else
		{
			var dialog = SpawnDialog(purchaseConfirmationDialogPrefab);
			var confirmationDialog = dialog.GetComponent<GUIBoostConfirmationDialog>();
			confirmationDialog.SetBoost(this.boosts[(int) boostType], bundleItem.bundleID);
			confirmationDialog.buyButtonTextManager.SetBundleForSale(bundleItem);
			
			confirmationDialog.OnClose += () => {
				// Closing counts as a cancel only when cancelOnClose is set. The flag is always
				// cleared here.
				if (cancelOnClose && onCancelCallback != null)
				{
					onCancelCallback();
				}
				_dialogActive = false;
				
				MetricsManager.SendEADPCustomEvents("2641", telemetryLocation, "IAP_CANCEL", string.Empty, telemetry_BoostName, string.Empty, string.Empty);
			};
			
			confirmationDialog.OnConfirm += () => {
				var preferCoins = SharedManagers.transactionDecider.PreferCoins();
				// For coin purchases the flag is cleared on confirm. Otherwise it stays set until
				// the dialog closes.
				if (preferCoins)
				{
					_dialogActive = false;
				}
				DoBoostBundlePurchase(bundleItem, onCompleteCallback, onErrorCallback, onCancelCallback, onDeferCallback, confirmationDialog);
			};
		}
	}
	
	void DoBoostBundlePurchase(MTXBundle bundle, Action onCompleteCallback, Action onErrorCallback, Action onCancelCallback, Action onDeferCallback, GUIBoostConfirmationDialog dialog)
	{
		// Each outcome first informs the dialog, if any, then the caller's callback, then logs
		// telemetry.
		SharedManagers.transactionDecider.PurchaseBundle(bundle.bundleID,
			// onSuccess
			() => {
				if (dialog != null)
				{
					dialog.ResultSuccess();
				}
				// On success the bundle's contents are granted here; callers should not grant them
				// again.
				GrantBundleContents(bundle, onCompleteCallback);
			},
			// onError
			(failureReason) => {
				PDebug.Log("Boost purchase error: " + failureReason);
				
				if (dialog != null)
				{
					dialog.ResultError(failureReason);
				}
				if (onErrorCallback != null)
				{
					onErrorCallback();
				}
				
				MetricsManager.SendEADPCustomEvents("2641", telemetryLocation, "IAP_PURCHASE", "IAP_FAIL", telemetry_BoostName, string.Empty, string.Empty);
			},
			// onCancel
			(cancelReason) => {
				PDebug.Log("Boost purchase canceled: " + cancelReason);
				
				if (dialog != null)
				{
					dialog.ResultCancel(cancelReason);
				}
				if (onCancelCallback != null)
				{
					onCancelCallback();
				}
				
				MetricsManager.SendEADPCustomEvents("2641", telemetryLocation, "IAP_PURCHASE", "IAP_CANCEL", telemetry_BoostName, string.Empty, string.Empty);
			},
			// onDeferred
			(deferReason) => {
				PDebug.Log("Boost purchase deferred: " + deferReason);
				
				if (dialog != null)
				{
					dialog.ResultDeferred(deferReason);
				}
				if (onDeferCallback != null)
				{
					onDeferCallback();
				}
								
				MetricsManager.SendEADPCustomEvents("2641", telemetryLocation, "IAP_PURCHASE", "IAP_DEFERRED", telemetry_BoostName, string.Empty, string.Empty);
			}
		);
	}
	
	GameObject SpawnDialog(GameObject prefab)
	{
		// Dialogs are modal now
		var dialog = DialogManager.SpawnDialog(prefab, true);
	    // Set on every spawn; only the OnClose handler, a coin confirm or a board start clears it.
	    _dialogActive = true;
	    
		return dialog;
	}
	
	/// <summary>
	/// Grant More Boosts
	/// </summary>
	/// <param name="boostType">The type of boost to grant</param>
	/// <param name="onCompleteCallback">Action to take on completion</param>
	/// <param name="isSeeded">If set to <c>true</c> is seeded.</param>
	public void GrantBoosts(Boost.BoostType boostType, Action onCompleteCallback, bool isSeeded = false)
	{
		GrantBoosts(boostType, AddBoostsAmount, onCompleteCallback, isSeeded, false);
	}

	/// <summary>
	/// Grant More Boosts
	/// </summary>
	/// <param name="boostType">The type of boost to grant</param>
	/// <param name="boostAmount">Amount of boost to grant</param>
	/// <param name="onCompleteCallback">Action to take on completion</param>
	/// <param name="isSeeded">If set to <c>true</c> is seeded</param>
	/// <param name="isFree">If set to <c>true</c> is free</param>
	public void GrantBoosts(Boost.BoostType boostType, int boostAmount, Action onCompleteCallback, bool isSeeded = false, bool isFree = false)
	{
		// Inventory is changed before onCompleteCallback, so the callback already sees the new
		// count.
		PersistedDataManager.instance.ModifyInventoryItemCount (BoostInventoryCategory, boostType.ToString (), boostAmount);
		if (onCompleteCallback != null)
		{
			onCompleteCallback ();
		}
		if (isSeeded)
		{
			/********** CUSTOM ********************************/
			telemetry_BoostName = boostType.ToString();
			var source = "SEED";
			MetricsManager.SendEADPCustomEvents("2642", "SOURCE", source, telemetry_BoostName, "False", string.Empty, string.Empty);
			PDebug.Log("telemetry call: player was seeded with the " + telemetry_BoostName + "boost");
		}
		else
		{	// Purchases here!
			// Every grant that is not seeded marks the user as monetized, free grants included.
			PersistedDataManager.instance.RecordUserHasMonetized();
			
			/********** CUSTOM ********************************/
			telemetry_BoostName = boostType.ToString();
			var preferCoins = SharedManagers.transactionDecider.PreferCoins();
			var priceString = string.Empty;
			// With coins preferred, or when the catalog price is not positive, this stays 0 and
			// priceString stays empty.
			var priceInCents = 0;
			// only set price
			if (!preferCoins)
			{
				var storeItemID = Boost.GetStoreItemID(boostType);
				priceInCents = SharedManagers.transactionManager.TryGetCatalogItemPriceInCents(storeItemID);
				if (priceInCents > 0)
				{
					priceString = priceInCents.ToString();
				}
			}
			if (!preferCoins && !isFree)
			{
				MetricsManager.SendEADPCustomEvents("2641", telemetryLocation, "IAP_PURCHASE", "IAP_SUCCESS", telemetry_BoostName, priceString, string.Empty);
			}
			MetricsManager.telemetry_sku = telemetry_BoostName;
			MetricsManager.telemetry_skuty = "BOOST";
			MetricsManager.telemetry_iapcent = priceInCents;
			MetricsManager.telemetry_iaploc = telemetryLocation;
			MetricsManager.SendCopernicusECommData();
			
			// get price for coins too!
			var premiumPriceString = string.Empty;
			if (preferCoins)
			{
				var storeItemID = Boost.GetStoreItemID(boostType);
				var premiumPriceInCoins = SharedManagers.transactionManager.TryGetCatalogItemPriceInCoins(storeItemID);
				if (premiumPriceInCoins > 0)
				{
					premiumPriceString = premiumPriceInCoins.ToString();
				}
			}
			if (!isFree)
			{
				MetricsManager.SendEADPCustomEvents("2642", "SOURCE", "BUY", telemetry_BoostName, preferCoins ? "True" : "False", premiumPriceString, string.Empty);
			}
			
			PDebug.Log("telemetry call: purchased the " + telemetry_BoostName + "boost");
			// Always reports quantity 1 at 0.99 USD; priceInCents is not used.
			SwrveComponent.Instance.SDK.Iap(1, telemetry_BoostName, 0.99, "USD");
		}
		// Written at once, before listeners hear that inventory changed.
		PersistedDataManager.instance.SaveImmediate ();

		if (this.OnBoostInventoryChanged != null)
		{
			this.OnBoostInventoryChanged(boostType);
		}
	}
	
	public void GrantBundleContents(MTXBundle bundle,  Action onCompleteCallback)
	{
		// Grant boosts!
		var boostType = bundle.primaryOffer.GetItemAsBoost();
		if (boostType != Boost.BoostType.Unknown)
		{
			PDebug.Log("Granting boost, adding for bundle " + boostType + ", amount = " + bundle.primaryOffer.quantity);

			// Deferred coin bundles go into the coin balance instead of the inventory, through a
			// new CoinsDeferred carrying the offer quantity rather than the entry in boosts.
			if (boostType == Boost.BoostType.CoinsDeferred)
			{
				var d = new CoinsDeferred();
				d.coinsToAdd = bundle.primaryOffer.quantity;
				d.Activate();

				NativeAlertHelper.ShowNativeAlert(string.Empty, SharedManagers.localizationManager.GetLocalizedString("MTX_COIN_DEFERRED_GRANTED"), this.gameObject, string.Empty, string.Empty);

				// Saved at once because the coins were deposited directly.
				PersistedDataManager.instance.SaveImmediate();
			}
			else
			{
				PersistedDataManager.instance.ModifyInventoryItemCount (BoostInventoryCategory, boostType.ToString(), bundle.primaryOffer.quantity);
				if (this.OnBoostInventoryChanged != null)
				{
					this.OnBoostInventoryChanged(boostType);
				}
			}

			var preferCoins = SharedManagers.transactionDecider.PreferCoins();
			if (preferCoins)
			{
				var bundleProduct = SharedManagers.catalogManager.GetProduct(bundle.bundleID);
				MetricsManager.SendEADPCustomEvents("2642", "SOURCE", "BUY", boostType.ToString(), "True", bundleProduct.GetPrice(true, bundleProduct.IsOnSale()).ToString(), string.Empty);
			}
			else
			{
				MetricsManager.SendEADPCustomEvents("2642", "SOURCE", "BUY", boostType.ToString(), "False", string.Empty, string.Empty);
			}
		}
		else
		{
			PDebug.Log("Couldn't grant " + bundle.primaryOffer.itemID + " as boost");
		}

		// A null bonusOffers is treated as empty.
		var bonusOffers = bundle.bonusOffers != null ? bundle.bonusOffers : new MTXBundleItem[0];
		foreach (var item in bonusOffers)
		{
			// Grant boosts!
			boostType = item.GetItemAsBoost();
			if (boostType != Boost.BoostType.Unknown)
			{
				PersistedDataManager.instance.ModifyInventoryItemCount (BoostInventoryCategory, boostType.ToString(), item.quantity);
				
				if (this.OnBoostInventoryChanged != null)
				{
					this.OnBoostInventoryChanged(boostType);
				}

				var preferCoins = SharedManagers.transactionDecider.PreferCoins();
				if (preferCoins)
				{
					var bundleProduct = SharedManagers.catalogManager.GetProduct(bundle.bundleID);
					MetricsManager.SendEADPCustomEvents("2642", "SOURCE", "BUY", boostType.ToString(), "True", bundleProduct.GetPrice(true, bundleProduct.IsOnSale()).ToString(), string.Empty);
				}
				else
				{
					MetricsManager.SendEADPCustomEvents("2642", "SOURCE", "BUY", boostType.ToString(), "False", string.Empty, string.Empty);
				}
			}
			else
			{
				PDebug.Log("Couldn't grant " + item.itemID + " as boost");
			}
		}
		
		// The callback runs before SaveImmediate.
		if (onCompleteCallback != null)
		{
			onCompleteCallback();
		}
		PersistedDataManager.instance.SaveImmediate();

		// Telemetry
		var priceInCents = SharedManagers.transactionManager.TryGetCatalogItemPriceInCents(bundle);
		MetricsManager.SendEADPCustomEvents("2641", telemetryLocation, "IAP_PURCHASE", "IAP_SUCCESS", bundle.bundleID, priceInCents.ToString(), string.Empty);
		
		/********** CUSTOM ********************************/
		MetricsManager.telemetry_sku = bundle.bundleID;
		MetricsManager.telemetry_skuty = "BOOST";
		MetricsManager.telemetry_iapcent = priceInCents;
		MetricsManager.telemetry_iaploc = telemetryLocation;
		MetricsManager.SendCopernicusECommData();

		PDebug.Log("telemetry call: purchased the " + bundle.bundleID + "boost");
		// Cents are converted to currency units, e.g. 199 becomes 1.99.
		SwrveComponent.Instance.SDK.Iap(1, bundle.bundleID, priceInCents / 100.0, "USD");
	}
	
	/// <summary>
	/// Whether to over-ride play selection to put a pyro ball in play
	/// </summary>
	/// <returns>True if a pyro ball should be used now</returns>
	public bool ShouldForcePyroBall()
	{
		// Forced only while a pyro ball is in stock and the current scene's level has not been
		// completed.
		return GetBoostInventoryCount(Boost.BoostType.PyroBall) > 0
			&& !SharedManagers.levelManager.HasCompletedLevel(Application.loadedLevelName);
	}
	
	#region Upsight rewards
	void OnUpsightRewardUnlocked(UpsightReward reward)
	{
		// The receipt check stops the same reward from being granted twice.
		if (!PersistedDataManager.instance.IsRewardAccepted(reward.receipt))
		{
			// Find BoostType
			var boostType = Boost.BoostType.Unknown;
			for (int ix = 0, n = boosts.Length; ix < n; ++ix)
			{
				// Compares the lower-cased enum name with reward.name exactly, so PyroBall matches
				// only "pyroball".
				if (boosts[ix].boostType.ToString().ToLower() == reward.name)
				{
					boostType = boosts[ix].boostType;
					break;
				}
			}
			if (boostType == Boost.BoostType.Unknown)
			{
				PDebug.LogError("Could not parse Upsight rewardName " + reward.name + " as BoostType");
				return;
			}
			
			PDebug.Log("Accepting Upsight reward: " + reward.quantity + " of " + boostType);
			
			PersistedDataManager.instance.ModifyInventoryItemCount(BoostInventoryCategory, boostType.ToString(), reward.quantity);
			
			if (this.OnBoostInventoryChanged != null)
			{
				this.OnBoostInventoryChanged(boostType);
			}
			
			// Marked accepted only after the inventory and listeners have been updated.
			PersistedDataManager.instance.MarkRewardAccepted(reward.receipt);
		}
		else
		{
			PDebug.LogError("Already claimed reward " + reward.receipt);
		}
	}
	#endregion
}
