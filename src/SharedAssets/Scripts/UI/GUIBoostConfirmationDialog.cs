using System;
using UnityEngine;

/// <summary>
/// Confirms a boost purchase. The coin or money button is chosen once, in Awake.
/// </summary>
public class GUIBoostConfirmationDialog : MonoBehaviour
{
	public event Action OnConfirm;
	public event Action OnClose;

	private const string PurchasingText = "PurchaseInProgress";
	private const string PurchaseSucceededText = "PurchaseSucceeded";
	private const string PurchaseFailedText = "PurchaseFailed";
	private const string PurchaseCanceledText = "PurchaseCanceled";
	private const string PurchaseDeferredText = "PurchaseDeferred";
	
	public string titleLocalizationID;
	public string bodyLocalizationID;
	private GameObject buyButton;
	
	public UIButton closeButton;
	public UILabel resultText;
	
	public UILabel titleLabel;
	public UILabel bodyLabel;
	public UISprite boostIcon;
	public BuyButtonTextWrangler buyButtonTextManager;

	public GameObject moneyBuyButton;
	public GameObject coinBuyButton;
	public UILabel coinAmount;
	
	private bool _waitingForResult;

	void Start()
	{
		resultText.gameObject.SetActive(false);
	}

	// Only set the button off for coins, since for money our buttons work like normal
	// For the coin button Start() is too late
	void Awake()
	{
		// Choosing the button also requires showCoinPriceOnButtons. The purchase flow further down
		// checks only PreferCoins.
		bool isCoin = SharedManagers.transactionDecider.PreferCoins() && SharedManagers.catalogManager.showCoinPriceOnButtons;
		// Both buttons are turned off first, so exactly one ends up active.
		coinBuyButton.SetActive(false);

		moneyBuyButton.SetActive(false);
		if (isCoin)
		{
			buyButton = coinBuyButton;
			coinBuyButton.SetActive(true);
		}
		else
		{
			buyButton = moneyBuyButton;
			moneyBuyButton.SetActive(true);
		}
	}

	public void SetBoost(Boost boost, string productIdentifier)
	{
		LocalizationManager localManager = SharedManagers.localizationManager;

		titleLabel.text = localManager.GetLocalizedString(boost.purchaseConfirmationTitle);
		
		bodyLabel.text = localManager.GetLocalizedString(boost.purchaseConfirmationDescription);

		boostIcon.spriteName = boost.iconSpriteName;
		boostIcon.atlas = boost.iconSpriteAtlas;
		// hack to resize the icon to the correct size for its specific atlas
		UISpriteData atlasSprite = boostIcon.GetAtlasSprite ();
		// The width is scaled by the sprite's aspect and the height is kept. A 64x32 sprite gives
		// aspect 2, so a width of 50 becomes 100.
		float aspect = ((float) atlasSprite.width) / ((float) atlasSprite.height);
		boostIcon.aspectRatio = aspect;
		boostIcon.SetDimensions((int)(boostIcon.width * aspect), boostIcon.height);

		// apply coin amount
		IACProduct product = SharedManagers.catalogManager.GetProduct(productIdentifier);
		bool isCoin = SharedManagers.transactionDecider.PreferCoins();
		if (product != null && isCoin)
		{
			// The coin price is truncated to an int, so 12.9 shows as 12.
			coinAmount.text =  ((int)product.GetPrice(true, product.IsOnSale())).ToString();
		}
	}
	
	public void OnBuyButtonRelease()
	{
		// Only wait for callbacks from money purchases, an not to get consumed with the word "purchasing" in coin purchase case
		// since coin purchases happen too quickly and call the success call before we show purchasing
		// the FTUE button dismisses the dialog so we still wait for it proper
		bool isCoin = SharedManagers.transactionDecider.PreferCoins();
		if (!isCoin)
		{
			_waitingForResult = true;
			ShowResultText(PurchasingText);
			// Close stays disabled until one of the Result methods re-enables it.
			closeButton.enabled = false;
		}
		
		if(OnConfirm != null)
		{
			OnConfirm();
		}
	}
	
	
	private void ShowResultText(string text)
	{
		// Hiding the buy button means a purchase cannot be restarted from this dialog.
		buyButton.SetActive(false);
		resultText.gameObject.SetActive(true);
		resultText.text = SharedManagers.localizationManager.GetLocalizedString(text);
	}
	
	
	public void OnCloseButtonRelease()
	{
		if (OnClose != null)
		{
			OnClose();
		}
		Destroy(gameObject);
	}


	public void ResultSuccess()
	{
		// Even in the case of a boost loss we destroy the purchase GUI since we destry the boost GUI right after
		if (SharedManagers.transactionDecider.PreferCoins())
		{
			// A coin success shows no success text. The dialog closes at once.
			Destroy (gameObject);
			return;
		}

		ShowResultText(PurchaseSucceededText);
		_waitingForResult = false;
		closeButton.enabled = true;
	}

	public void ResultError(string failureReason)
	{
		ShowResultText(PurchaseFailedText);
		_waitingForResult = false;
		closeButton.enabled = true;
	}
	
	public void ResultCancel(string cancelReason)
	{
		ShowResultText(PurchaseCanceledText);
		_waitingForResult = false;
		closeButton.enabled = true;
	}
	
	public void ResultDeferred(string deferReason)
	{
		ShowResultText(PurchaseDeferredText);
		_waitingForResult = false;
		closeButton.enabled = true;
	}
}
