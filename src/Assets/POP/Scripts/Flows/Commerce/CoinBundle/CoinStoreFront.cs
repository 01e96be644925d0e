/*
 * Builds the coin store. On Awake it records the starting coin balance, shows it, and fills five
 * item slots from tunable game data, falling back to the inspector product identifiers. ShowDialog
 * then instantiates one row per slot under the row container and hands each its product ID,
 * promotional flags and callbacks. Rows lock and unlock the whole store around a purchase through
 * EnableStore, and a successful purchase animates the balance text from the recorded start balance
 * to the new one.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class CoinStoreFront : MonoBehaviour
{
    public const int STORE_ENTRY_NUMBER = 5;

    public GameObject currencyRowPrefab;

    public string[] productIdentifiers;

    public UILabel balanceText;
	public UISprite balanceIcon;

    public GameObject _rowContainer;


    /// <summary>
    /// Per-slot settings read from game data; a slot whose entry lacks a key keeps the constructor
    /// default.
    /// </summary>
    class StoreItem
    {
        public string pid;
        public bool highlighted;
        public bool showBadge;
        public bool btnAnim;
        public int iconIndex;

        public StoreItem()
        {
            pid = null;
            highlighted = false;
            showBadge = false;
            btnAnim = false;
            iconIndex = 0;
        }
    };

    StoreItem[] items;

    private Action coinPurchaseGrantItemCallback;
    private Action<string> coinPurchaseFailureCallback;
    private Action<string> coinPurchaseCancelCallback;
    private Action<string> coinPurchaseDeferredCallback;

    private List<CoinStoreFrontRow> rows;

    /// <summary>
    /// Captured once on Awake; every balance animation starts from this value.
    /// </summary>
    int _startBalance;

    public UIButton closeButton;

    void Start()
    {

	}

	void Awake()
	{
        rows = new List<CoinStoreFrontRow>();

        _startBalance = (int)SharedManagers.transactionDecider.coinManager.GetCurrentBalance();
        balanceText.text = ScoreUIController.FormatScoreString(_startBalance);

        items = new StoreItem[STORE_ENTRY_NUMBER];

        for (int i = 0; i < STORE_ENTRY_NUMBER; ++i)
        {
            items[i] = new StoreItem();
        }

        RefreshStoreItem();
    }

    void Update () {

    }
    

    /// <summary>
    /// Tweens the shown balance from _startBalance to the current balance over duration seconds;
    /// iTween calls OnBalanceTextTweenUpdate with each interpolated value, for example counting 500
    /// up to 600 over 4 seconds.
    /// </summary>
    public void PlayCoinBalanceAnimation(float duration) 
	{
		int balance = (int)(SharedManagers.transactionDecider.coinManager.GetCurrentBalance());

        Hashtable properties = new Hashtable();

        properties.Add("from", _startBalance);
		properties.Add("to", balance);
		properties.Add("time", duration);
		properties.Add("onupdate", "OnBalanceTextTweenUpdate");
		properties.Add("onupdatetarget", gameObject);
		
		iTween.ValueTo(gameObject, properties);
	}
	
	private void OnBalanceTextTweenUpdate(int newValue)
	{
        balanceText.text = ScoreUIController.FormatScoreString(newValue);
	}

    public void OnCloseButtonClosed() {
        Destroy(gameObject);
    }

    // this function initializes the store item from game data
    // if an SKU id does not exist
    // or the game data is in a bad format
    // the default SKUs are used
    public void RefreshStoreItem()
    {
        List<object> storeItems = GameDataTunables.GetCoinStoreItems();

        bool fail = false;

        // Missing data or any count other than exactly five keeps the default product IDs with
        // every flag at its default.
        if (storeItems == null || storeItems.Count != STORE_ENTRY_NUMBER)
        {
            PDebug.LogWarning("Using default store entries");
            for (int i = 0; i < STORE_ENTRY_NUMBER; ++i)
            {
                items[i].pid = productIdentifiers[i];
            }

            return;
        }

        for (int i = 0; i < STORE_ENTRY_NUMBER; ++i)
        {
            Dictionary<string, object> item = storeItems[i] as Dictionary<string, object>;
            if (item != null)
            {
                if (item.ContainsKey("pid"))
                {
                    string pid = item["pid"].ToString();
                    items[i].pid = pid;
                }
                else
                {
                    fail = true;
                    break;
                }

                if (item.ContainsKey("highlightBackground"))
                {
                    String highlight = item["highlightBackground"].ToString();
                    // TryParse writes false when the text is not a boolean, so an unreadable value
                    // turns the flag off instead of failing the entry.
                    Boolean.TryParse(highlight, out items[i].highlighted);
                }

                if (item.ContainsKey("showBadge"))
                {
                    String highlight = item["showBadge"].ToString();
                    Boolean.TryParse(highlight, out items[i].showBadge);
                }

                if (item.ContainsKey("buttonAnim"))
                {
                    String highlight = item["buttonAnim"].ToString();
                    Boolean.TryParse(highlight, out items[i].btnAnim);
                }

                if (item.ContainsKey("icon"))
                {
                    String icon = item["icon"].ToString();
                    // An unparsable icon value yields index 0; the row ignores indexes outside its
                    // icon array.
                    Int32.TryParse(icon, out items[i].iconIndex); 
                }
            }
            else
            {
                fail = true;
                break;
            }
        }

        // On a failed entry only the product IDs are reset; flags already parsed for earlier slots
        // stay as read.
        if (fail)
        {
            PDebug.LogWarning("Invalid store items entry, using default");
            for (int i = 0; i < STORE_ENTRY_NUMBER; ++i)
            {
                items[i].pid = productIdentifiers[i];
            }
        }
    }

    /// <summary>
    /// Toggles every row's buy button and the close button together, so no second purchase or close
    /// can start while one is pending.
    /// </summary>
    public void EnableStore(bool e)
    {
        for (int i = 0; i < rows.Count; ++i)
        {
            rows[i].buyButton.isEnabled = e;
        }

        closeButton.isEnabled = e;
    }

    public void ShowDialog(System.Action grantItemCallback, Action<string> failureCallback, Action<string> cancelCallback, Action<string> deferredCallback, bool reverseSale = true)
    {
        // Rows are built only when reverseSale is true; otherwise nothing is created.
        if (reverseSale)
        {
            for (int i = 0; i < STORE_ENTRY_NUMBER; ++i)
            {
                GameObject row = (GameObject)GameObject.Instantiate(currencyRowPrefab);
                CoinStoreFrontRow storeFrontRow = row.GetComponent<CoinStoreFrontRow>();

                // Grant wrapper run from the success dialog's continue button: it destroys this
                // store, refreshes the balance label (Destroy takes effect at frame end, so this
                // still runs) and then calls the caller's grant callback.
                Action grantItemCallbackHelper = () =>
                {
                    Destroy(gameObject);
                    balanceText.text = ScoreUIController.FormatScoreString((int)SharedManagers.transactionDecider.coinManager.GetCurrentBalance());
                    grantItemCallback();
                };
                
                // Row setup must precede SetupPromotionalItems, which reads the sale state and
                // quantities stored here to build the badge.
                storeFrontRow.SetupRowWithReverseSale(items[i].pid, grantItemCallbackHelper, failureCallback, cancelCallback, deferredCallback, null, gameObject.GetComponent<CoinStoreFront>());
                storeFrontRow.SetupPromotionalItems(items[i].highlighted, items[i].showBadge, items[i].btnAnim, reverseSale, items[i].iconIndex);
                
                rows.Add(storeFrontRow);

                row.transform.parent = _rowContainer.transform;
                row.transform.localScale = _rowContainer.transform.localScale;
            }

            return;
        }
    }

}
