/*
 * Decides how a catalog product is paid for: with real money through the store, or from an in-app
 * coin balance when coins are preferred and the product allows it. The coin preference starts off
 * and can be turned on by SetCoinPreference or by the A/B test this component registers for in
 * Start. PurchaseBundle looks the product up in the shared catalog and uses the catalog's
 * purchase-in-progress flag as a lock, so only one purchase runs at a time. It then either hands a
 * SKU and wrapped callbacks to the transaction manager, or withdraws coins and grants the item
 * directly.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class TransactionDecider : MonoBehaviour, ABTestable
{
	/// <summary>
	/// Key read from the A/B variables dictionary in ApplyABTestVariables.
	/// </summary>
	private const string ABTestVariableCurrencyEnabled				= "enable_currency";

	public	GameObject				purchaseConfirmationPrefab;

	// FRFIVE-1242 Currency Prototype A/B Test
	private bool					_currencyEnabled		=	false;
	/// <summary>
	/// Coin balance used by the coin branch of PurchaseBundle; Start replaces it with a fresh
	/// instance.
	/// </summary>
	public IACCoinManager			coinManager;

	private void Start()
	{
		// Coins stay off until SetCoinPreference or the A/B test turns them on.
		_currencyEnabled				=	false;
		coinManager						=	new IACCoinManager();
		SharedManagers.abTestManager.RegisterTestable(this);
	}

	//Update is called once per frame
	private void Update()
	{

	}

	public void SetCoinPreference(bool p)
	{
		_currencyEnabled				=	p;
	}

	public bool	PreferCoins()
	{
		return _currencyEnabled;
	}

	public	void	PurchaseBundle(string productIdentifier,
								   System.Action grantItemCallback,
								   System.Action<string> failureCallback = null,
								   System.Action<string> cancelCallback = null,
								   System.Action<string> deferredCallback = null,
								   System.Action<string>	insufficientBalanceCallback = null)
	{
		// check network connection
		if (!SharedManagers.transactionDecider.PreferCoins() && !NetworkHelper.CheckForActiveNetworkConnection(this.gameObject, true))
		{
			// The network check is skipped when coins are preferred, because a coin purchase can
			// finish offline; the real-money branch repeats the check.
			failureCallback(SharedManagers.localizationManager.GetLocalizedString("ConnectionErrorNoNetwork"));
		}
		else
		{
			PDebug.Log("tring to buy product: "+productIdentifier);

			IACProduct	product						=	SharedManagers.catalogManager.GetProduct(productIdentifier);
			IACCatalogManager cm = SharedManagers.catalogManager;
			// Refuses a second purchase while the catalog flag is still set from an earlier one.
			if (cm.IsPurchaseInProgress())
			{
				PDebug.Log("Another Purchase In Progress");
				failureCallback(SharedManagers.localizationManager.GetLocalizedString("MTX_ANOTHER_PURCHASE_IN_PROGRESS"));
				return;
			}

			PDebug.Log(product == null ? "product is null" : "product is not null");

			// The flag is set here, and its result is taken as whether this attempt may go on.
			bool purchaseStarted						=	cm.PurchaseInProgress(true);

			if ((product == null)||(!purchaseStarted))
			{
				if (failureCallback != null)
				{
					failureCallback(SharedManagers.localizationManager.GetLocalizedString("MTX_PRODUCT_NOT_AVAILABLE_1"));
				}

				if (product == null)
				{
					// The flag is cleared only when the product was missing; when purchaseStarted
					// was false it is left as it was.
					cm.PurchaseInProgress(false);
				}
			}
			else
			{
				// Sale state decides which SKU and which price are used below.
				bool saleIsActive			=	product.IsOnSale();

				if (!product.Purchasable())
				{
					if (failureCallback != null)
					{
						cm.PurchaseInProgress(false);
						failureCallback(SharedManagers.localizationManager.GetLocalizedString("MTX_PRODUCT_CANT_BE_PURCHASED"));
					}
				}
				else
				{
					// purchase either as a physical item (real money) or as a virtual item (IAC - in-app currency)
					if (product.IsPhysicalGood() && ((!PreferCoins()) || (!product.IsVirtualGood())))
					{
						// physical purchase
						if (!NetworkHelper.CheckForActiveNetworkConnection(this.gameObject, true))
						{
							// The lock is released before reporting failure so that a later
							// purchase is not blocked.
							cm.PurchaseInProgress(false);
							failureCallback(SharedManagers.localizationManager.GetLocalizedString("ConnectionErrorNoNetwork"));
						}
						else
						{
							string						skuForProduct;
							
							// The SKU sent to the store depends on whether the sale is active.
							skuForProduct				=	product.GetSkuIdentifier(false, saleIsActive);
							PDebug.Log("purchasing sku: "+skuForProduct+"");

							// wrap purchase callbacks for the purchase manager here
							System.Action success = () =>
							{
								// Each wrapper clears the flag before it forwards to the caller's
								// callback, so the lock is released whatever the store reports.
								cm.PurchaseInProgress(false);
								grantItemCallback();
							};
							
							System.Action<string> failure = (input) =>
							{
								cm.PurchaseInProgress(false);
								failureCallback(input);
							};
							
							System.Action<string> cancel = (input) =>
							{
								cm.PurchaseInProgress(false);
								cancelCallback(input);
								
							};
							System.Action<string> deferred = (input) =>
							{
								cm.PurchaseInProgress(false);
								deferredCallback(input);

							};
							
							// Control returns at once; one of the wrapped callbacks runs later
							// when the store responds.
							SharedManagers.transactionManager.PurchaseBundle(skuForProduct, success, failure, cancel, deferred);
						}
					}
					else
					{
						// buy with coins

						long					coinBalanceInt;
						float					coinCost;

						// Example: a balance of 100 and a cost of 75 passes the check, so 75 is
						// withdrawn. The (long) cast drops any fraction of a float cost.
						coinBalanceInt			=	coinManager.GetCurrentBalance();
						coinCost				=	product.GetPrice(true, saleIsActive);
						
						if (coinBalanceInt >= coinCost)
						{
							// enough coins, purchase it
							coinManager.Withdraw((long)coinCost);
							grantItemCallback();
							// Saves right after the grant so that the withdrawal and the granted
							// item are stored together.
							PersistedDataManager.instance.SaveImmediate(true);
							cm.PurchaseInProgress(false);
						}
						else
						{
							if (insufficientBalanceCallback != null)
							{
								// insufficient balance callbacks should call product.Activate themselves in the callback
								insufficientBalanceCallback(string.Empty);
							}
							// Fake some null callbacks so that purchaseCofirmation dialog doesn't complain
							System.Action succes = () => { };
							System.Action<string> fail = (str) => { };
							System.Action<string> cancel = (str) => { };
							System.Action<string> def = (str) => { };
							// The flag is released before the purchase dialog opens, so a purchase
							// started from that dialog can take the lock.
							cm.PurchaseInProgress(false);
							SharedManagers.uiHelper.ShowPurchaseDialog(succes, fail, cancel, def, true);

						}
					}

				}
			}
		}
	}

	// AB Test
	public string GetABTestResourceID() { return "abtest_currency"; }
	
	public void ApplyABTestVariables(Dictionary<string, string> variables)
	{
		string value;
		if (variables.TryGetValue(ABTestVariableCurrencyEnabled, out value))
		{
			// When the key is absent the current preference stays unchanged.
			ABTestManager.TryConvertValueAbsolute(value, ref _currencyEnabled);
		}
	}
}
