/*
 * Purchase confirmation for one boss-battle retry. Awake runs first and shows either the coin or
 * the money buy button, pointing yesButton at it; Start then fills the title, boost text and round
 * count and hands the single-item bundle to the button text wrangler. Yes starts the bundle
 * purchase with callbacks for each outcome. Success grants and activates one retry boost, saves
 * and closes; error shows a message; cancel shows a message and restores the original texts after
 * resetAfterCancelWaitTime seconds. ShowResultText re-enables all three buttons whenever it
 * changes the texts.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class BossBattlePurchaseConfirmationDialog : MonoBehaviour
{
	public UILabel title;
	public UILabel description;
	public UILabel boostDescription;

	// these are the purchase buttons
	private UIButton yesButton;
	public GameObject moneyBuyButton;
	public GameObject coinBuyButton;
	public UILabel coinAmount;
	public UIButton noButton;
	public UIButton closeButton;

	public BuyButtonTextWrangler buyButtonTextManager;

	// Related to Purchasing
	public Action purchaseConfirmedCallback;
	public Action canceledCallback;

	private static Action<string> rl;
	public float resetAfterCancelWaitTime = 5.0f;

	private void Start()
	{
		var ls = SharedManagers.localizationManager;
		
		var titleStr = ls.GetLocalizedString("BossBattlePurchaseTitleID");
		
		this.title.text = string.Format(titleStr, Managers.bossBattleManager.bossMasterPower.GetLocalizedName());

		this.description.text = ls.GetLocalizedString("BossBattlePurchaseBoostID");

		titleStr = SharedManagers.localizationManager.GetLocalizedString("BossBattlePurchaseRoundTextID");
		// The round text uses a 1-based index; e.g. series index 0 of a 3-level series reads 1 and
		// 3.
		this.boostDescription.text = string.Format(titleStr, (SharedManagers.levelManager.getCurrentLevelSeriesIndex() + 1), SharedManagers.levelManager.getCurrentLevelSeriesCount());

		buyButtonTextManager.SetBundleForSale(SharedManagers.mtxBundleManager.GetSingleItemMTXBundle(StoreItemID.BossRebattle));
	}

	private void Awake()
	{
		//Determine which button we're showing
		//
		bool preferCoins = SharedManagers.transactionDecider.PreferCoins();

		bool showCostOnCoins = preferCoins && SharedManagers.catalogManager.showCoinPriceOnButtons;

		// Both buttons are hidden first so only the chosen one ends up active.
		coinBuyButton.SetActive(false);
		moneyBuyButton.SetActive(false);
		if ( showCostOnCoins )
		{
			yesButton = coinBuyButton.GetComponent<UIButton>();
			coinBuyButton.SetActive( true );
			IACProduct boostProduct = SharedManagers.catalogManager.GetProduct("BossRebattle_Single");
			if ( boostProduct != null )
			{
				// The price is cast to int, so it shows as a whole number of coins.
				coinAmount.text = ((int)boostProduct.GetPrice(true, boostProduct.IsOnSale())).ToString();
			}
		}
		else
		{
			yesButton = moneyBuyButton.GetComponent<UIButton>();
			moneyBuyButton.SetActive( true );
		}
	}
	
	public void YesButtonClicked()
	{
		string currentTitle = this.title.text;
		string currentDescription = this.description.text;

		// For money purchases the buttons are locked while the store works; they have to be
		// disabled after ShowResultText, because that call re-enables them.
		if ( !SharedManagers.transactionDecider.PreferCoins() )
		{
			ShowResultText(SharedManagers.localizationManager.GetLocalizedString("PurchasingID"), string.Empty);

			yesButton.enabled = false;
			noButton.enabled = false;
			closeButton.enabled = false;
		}

		Action<string> rl = (str) =>
		{
		};
		
		// The fourth callback ignores its argument and treats that outcome as a completed payment.
		SharedManagers.transactionDecider.PurchaseBundle( "BossRebattle_Single",
			this.OnPaymentDidComplete,
			this.OnPaymentError,
			this.OnPaymentDidCancel,
			(ignore) => { OnPaymentDidComplete(); },
			rl
		);

	}
	
	public void NoButtonClicked()
	{
		if(this.canceledCallback != null)
			this.canceledCallback();
		
		DestroyObject(gameObject);
	}
	
	private void OnPaymentError(string reason)
	{
		PDebug.Log("Payment error: " + reason);
		ShowResultText(SharedManagers.localizationManager.GetLocalizedString("PaymentErrorID"), string.Empty);
	}
	
	private void OnPaymentDidCancel(string reason)
	{
		PDebug.Log("Payment canceled: " + reason);

		// The buttons keep their current state here; ResetResult re-enables them after the wait.
		this.title.text = SharedManagers.localizationManager.GetLocalizedString("PaymentCenceledID");
		this.description.text = string.Empty;

		StartCoroutine(ResetResult());
	}

	private System.Collections.IEnumerator ResetResult()
	{
		yield return new WaitForSeconds(resetAfterCancelWaitTime);

		string format = SharedManagers.localizationManager.GetLocalizedString("BossBattlePurchaseTitleID");
		var bossName = Managers.bossBattleManager.bossMasterPower.GetLocalizedName();
		
		string title = string.Format(format, bossName);
		string descr = SharedManagers.localizationManager.GetLocalizedString("BossBattlePurchaseBoostID");
		ShowResultText(title, descr);
	}

	private void OnPaymentDidComplete()
	{
		PDebug.Log("Payment completed");
		PersistedDataManager.instance.RecordUserHasMonetized();

		// One retry is granted before it is activated.
		SharedManagers.boostManager.GrantBoosts(Boost.BoostType.BossBattleRetry, 1, null, false, false);
		SharedManagers.boostManager.ActivateBoost(Boost.BoostType.BossBattleRetry);
		
		if(this.purchaseConfirmedCallback != null)
			this.purchaseConfirmedCallback();

		// The save runs after the callback, so any changes the callback makes to persisted data go
		// into the immediate save.
		PersistedDataManager.instance.SaveImmediate(true);
		
		DestroyObject(gameObject);
	}

	private void ShowResultText(string text1, string text2)
	{
		yesButton.enabled = true;
		noButton.enabled = true;
		closeButton.enabled = true;
		this.title.text = text1;
		this.description.text = text2;
	}

}
