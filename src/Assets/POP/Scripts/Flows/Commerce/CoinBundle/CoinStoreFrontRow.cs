/*
 * One purchasable coin bundle row. SetupRowWithReverseSale resolves the catalog product and its
 * display bundle, showing either a single coin quantity or, on sale, the old quantity beside the
 * sale SKU's quantity, and it switches the purchased ID to the sale SKU's product.
 * SetupPromotionalItems then applies background, badge, button pulse and icon. A buy click locks
 * the parent store and starts the purchase; four wrapped callbacks unlock it, show a success or
 * failure dialog and log a metric event.
 */
using UnityEngine;
using System;

public class CoinStoreFrontRow : MonoBehaviour {

    public const string SaleItemBadgeTextKey = "SaleItemBadgeText";

    public GameObject priceObject;
    
    public GameObject oldPriceObject;
	
	public GameObject newPriceObject;
    
    public GameObject onSaleBadge;

    public UILabel saleBadgeLine1;

    public UILabel saleBadgeLine2;
    
    public UIButton buyButton;

    public UILabel buyButtonText;

    public TweenScale tweenScale;

    public GameObject normalBackground;

    public GameObject highlightedBackground;
    
    public GameObject coinPurchaseSuccessPrefab;
	
	public GameObject coinPurchaseFailedPrefab;

    public GameObject[] icons;
	
	/// <summary>
	/// Product ID actually bought; null when the product or bundle lookup failed, which makes the
	/// buy button report the product as unavailable.
	/// </summary>
	string pid;

    private Action grantItemCallback;
    private Action<string> failureCallback;
    private Action<string> cancelCallback;
    private Action<string> deferredCallback;

    private Action<string> insufficientBalanceCallback;


    /// <summary>
    /// quantity holds the coins bought; oldQuantity holds the display bundle's count and is set
    /// only for sale items.
    /// </summary>
    float price;
    float oldPrice;
    int quantity;
    int oldQuantity;
    bool saleItem;
    int _iconIndex;

    CoinStoreFront parent;

	void Start()
	{

	}

	/// <summary>
	/// Starts with only the first icon visible; SetupPromotionalItems may swap it for another.
	/// </summary>
	void Awake()
	{
        for (int i = 0; i < icons.Length; ++i) {
            icons[i].SetActive(false);
        }
        icons[0].SetActive(true);

    }

    void Update()
	{

	}

    public void SetupRowWithReverseSale(string productIdentifier, System.Action grantItemCallback, Action<string> failureCallback, Action<string> cancelCallback, Action<string> deferredCallback, Action<string> insufficientBalanceCallback, CoinStoreFront parent)
    {
        this.parent = parent;

        // Resets every visual to the plain, disabled state, so the row offers nothing unless both
        // lookups below succeed.
        onSaleBadge.SetActive(false);
        normalBackground.SetActive(true);
        highlightedBackground.SetActive(false);
        priceObject.SetActive(false);
        oldPriceObject.SetActive(false);
        newPriceObject.SetActive(false);

        buyButton.isEnabled = false;
        
        this.grantItemCallback = grantItemCallback;
        this.failureCallback = failureCallback;
        this.deferredCallback = deferredCallback;

        IACCatalogManager catalogManager = SharedManagers.catalogManager;
        IACProduct iapProduct = catalogManager.GetProduct(productIdentifier);

        MTXBundle displayBundle = SharedManagers.mtxBundleManager.GetMTXBundle(productIdentifier);

        PDebug.Log("product: " + productIdentifier + (iapProduct == null ? " is null" : " is not null" ));
        PDebug.Log("bundle: " + productIdentifier + (displayBundle == null ? " is null" : " is not null") );

        if (iapProduct != null && displayBundle != null)
        {

            bool onSale = iapProduct.IsOnSale();
            saleItem = onSale;

                    PDebug.Log("!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
                    PDebug.Log(onSale ? "onSale" : "notOnSale");

            if (onSale)
            {
                // For a sale, the sale SKU's bundle supplies the coins now offered while the
                // display bundle supplies the old quantity shown beside it.
                string onSaleSkuId = iapProduct.GetSkuIdentifierUnsafe(useVirtual: false, onSale: true);
                MTXBundle originalBundle = SharedManagers.mtxBundleManager.GetMTXBundleForSKU(onSaleSkuId);

                UILabel oldPriceLabel = oldPriceObject.GetComponent<UILabel>();
                UILabel newPriceLabel = newPriceObject.GetComponent<UILabel>();
                
                oldQuantity = displayBundle.primaryOffer.quantity;
                quantity = originalBundle.primaryOffer.quantity;

                oldPriceLabel.text = string.Empty + oldQuantity;
                newPriceLabel.text = string.Empty + quantity;
                
                oldPriceObject.SetActive(true);
                newPriceObject.SetActive(true);
                
                // The row buys the sale SKU's product, so the button price and the later grant
                // lookup both use this ID rather than productIdentifier.
                pid = catalogManager.GetProductIdentifier(onSaleSkuId);
                buyButtonText.text = catalogManager.GetProduct(pid).priceLocale;

                PDebug.Log("PID " + pid + " old price: " + oldQuantity + " new price: " + quantity + " price locale: " + buyButtonText.text);
            }
            else
            {
                UILabel priceLabel = priceObject.GetComponent<UILabel>();
                
                quantity = displayBundle.primaryOffer.quantity;
                priceLabel.text = string.Empty + quantity;
                
                priceObject.SetActive(true);
                
                pid = productIdentifier;
                buyButtonText.text = catalogManager.GetProduct(pid).priceLocale;

                PDebug.Log("PID " + pid + " old price: " + oldQuantity + " new price: " + quantity + " price locale: " + buyButtonText.text);
            }
        
            // The button is enabled only on this path, after a price has been filled in.
            buyButton.isEnabled = true;
        }
        else
        {
            pid = null;
        }
    }

    /// <summary>
    /// Must run after SetupRowWithReverseSale, since the badge needs saleItem and the quantities
    /// stored there.
    /// </summary>
    public void SetupPromotionalItems(bool highlighted, bool showBadge = false, bool buttonAnim = false, bool reverseSale = true, int iconIndex = 0)
    {
        if (highlighted)
        {
            normalBackground.SetActive(false);
            highlightedBackground.SetActive(true);
        }

        // The badge appears only when requested and the row really is on sale.
        if (showBadge && saleItem)
        {
            int discountPrecentage = 0;
            if (reverseSale)
            {
                // Discount is the share of coins the old bundle lacks against the sale bundle,
                // truncated: old 100 and new 125 give (1 - 0.8) * 100 = 20%.
                discountPrecentage = (int) ((1 - oldQuantity / (float)quantity) * 100);
            }
            else
            {
                discountPrecentage = (int)((1 - price / oldPrice) * 100);
            }
            saleBadgeLine1.text = discountPrecentage + "%";
            saleBadgeLine2.text = SharedManagers.localizationManager.GetLocalizedString(SaleItemBadgeTextKey);
            onSaleBadge.SetActive(true);
        }

        if (buttonAnim)
        {
            tweenScale.enabled = true;
        }

        // Out-of-range indexes leave icons[0] shown and _iconIndex unchanged; index 0 hides and
        // then reshows the same icon.
        if (iconIndex >= 0 && iconIndex < icons.Length)
        {
            icons[0].SetActive(false);
            icons[iconIndex].SetActive(true);
            _iconIndex = iconIndex;
        }
    }

    /// <summary>
    /// Spawns a separate failure dialog with the localized message for id; that dialog removes
    /// itself when closed.
    /// </summary>
    private void ShowFailedDialog(string id)
    {
        GameObject coinPurchaseFailed = (GameObject)GameObject.Instantiate(coinPurchaseFailedPrefab);
        CoinPurchaseFailed coinPurchaseFailedComponent = coinPurchaseFailed.GetComponent<CoinPurchaseFailed>();
        coinPurchaseFailedComponent.label.text = SharedManagers.localizationManager.GetLocalizedString(id);
    }


    public void OnBuyButtonClicked()
    {
        if (pid != null)
        {
            // Runs when the purchase is granted: unlocks the store, deposits the bundle's coin
            // count, saves at once, then opens the success dialog, which flies coins from this
            // row's icon to the balance icon and triggers the parent's balance tween.
            Action grantItemCallbackHelper = () => {
                parent.EnableStore(true);
                MTXBundle bundle = SharedManagers.mtxBundleManager.GetMTXBundle(pid);
                if (bundle != null)
                {
                    int amount = bundle.primaryOffer.quantity;
                    SharedManagers.transactionDecider.coinManager.Deposit(amount);
                    PersistedDataManager.instance.SaveImmediate(true);

                    UISprite coinSprite = icons[_iconIndex].GetComponent<UISprite>();
                    GameObject coinPurchaseSuccess = (GameObject)GameObject.Instantiate(coinPurchaseSuccessPrefab);
                    CoinPurchaseSuccess coinPurchaseSuccessComponent = coinPurchaseSuccess.GetComponent<CoinPurchaseSuccess>();
                    // The store's wrapped grant callback runs only when the player presses
                    // continue on the success dialog, which also closes the store.
                    coinPurchaseSuccessComponent.callback = grantItemCallback;
                    coinPurchaseSuccessComponent.Setup(amount, coinSprite, parent.balanceIcon.gameObject.transform.position, parent.PlayCoinBalanceAnimation);

                    MetricsManager.SendPELBERIXCustomEvents("2641", "COIN_STORE", "IAP_PURCHASE", "IAP_SUCCESS", pid, amount.ToString(), string.Empty, false);
                }
                else
                {
                    // If the bundle can no longer be found, no coins are deposited and a failure
                    // is shown and logged instead.
                    ShowFailedDialog("MTX_INSUFFICIENT_BALANCE_WITH_FAILURE");
                    MetricsManager.SendPELBERIXCustomEvents("2641", "COIN_STORE", "IAP_PURCHASE", "IAP_FAIL", pid, string.Empty, string.Empty, false);
                }
            };

            // Failure, deferred and cancel share one pattern: unlock the store, show a dialog with
            // an outcome-specific message, and look up the coin count for the metric, leaving it
            // empty when the bundle is missing.
            Action<string> failureCallbackHelper = (string str) => {
                parent.EnableStore(true);
                ShowFailedDialog("MTX_INSUFFICIENT_BALANCE_WITH_FAILURE");
                MTXBundle bundle = SharedManagers.mtxBundleManager.GetMTXBundle(pid);
                string amount = string.Empty;
                if (bundle != null)
                {
                    amount = bundle.primaryOffer.quantity.ToString();
                }
                MetricsManager.SendPELBERIXCustomEvents("2641", "COIN_STORE", "IAP_PURCHASE", "IAP_FAIL", pid, amount, string.Empty, false);
            };

            Action<string> deferredCallbackHelper = (string str) => {
                parent.EnableStore(true);
                ShowFailedDialog("MTX_INSUFFICIENT_BALANCE_WITH_DEFERRED");
                MTXBundle bundle = SharedManagers.mtxBundleManager.GetMTXBundle(pid);
                string amount = string.Empty;
                if (bundle != null)
                {
                    amount = bundle.primaryOffer.quantity.ToString();
                }
                MetricsManager.SendPELBERIXCustomEvents("2641", "COIN_STORE", "IAP_PURCHASE", "IAP_DEFERRED", pid, amount, string.Empty, false);
            };

            Action<string> cancelCallbackHelper = (string str) =>
            {
                parent.EnableStore(true);
                ShowFailedDialog("MTX_INSUFFICIENT_BALANCE_WITH_CANCEL");
                MTXBundle bundle = SharedManagers.mtxBundleManager.GetMTXBundle(pid);
                string amount = string.Empty;
                if (bundle != null)
                {
                    amount = bundle.primaryOffer.quantity.ToString();
                }
                MetricsManager.SendPELBERIXCustomEvents("2641", "COIN_STORE", "IAP_CANCEL", string.Empty, pid, amount, string.Empty, false);
            };
            
            // The store stays locked until one of the four helpers runs; each begins by
            // re-enabling it.
            parent.EnableStore(false);
            SharedManagers.transactionDecider.PurchaseBundle(pid, grantItemCallbackHelper, failureCallbackHelper, cancelCallbackHelper, deferredCallbackHelper);
        }
        else
        {
            ShowFailedDialog("MTX_PRODUCT_NOT_AVAILABLE_1");
        }
    }
}
