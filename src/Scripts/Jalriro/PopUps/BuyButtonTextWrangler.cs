/*
 * Sets a buy button's label to either a plain localized text or a text-plus-price form. The price
 * form is used only when the pricing A/B test turns the price on, a bundle is set, the player
 * holds none of the bundle's primary boost and a non-empty price string comes back. The component
 * stays registered with the A/B test manager for its lifetime and refreshes the label whenever the
 * bundle or the test variables change.
 */
using UnityEngine;
using System.Collections.Generic;

public class BuyButtonTextWrangler : MonoBehaviour, ABTestable
{
	private const string ABTestVariableSKUPriceVisible = "sku_price_visible";

	public UILabel buttonText;
	private bool _priceIsVisible;

	public string defaultButtonID = "BuyBtnID";
	public string buttonIDWithPrice = "BuyBtnWithPrice";

	private MTXBundle _bundleForSale;

	private void Start()
	{
		SharedManagers.abTestManager.RegisterTestable( this );
		UpdateText();
	}

	private void OnDestroy()
	{
		SharedManagers.abTestManager.UnregisterTestable( this );
	}

	public void SetBundleForSale(MTXBundle bundle)
	{
		_bundleForSale = bundle;
		UpdateText();
	}

	private void UpdateText()
	{
		LocalizationManager loc = SharedManagers.localizationManager;
					
		string idToShow = defaultButtonID;
		Dictionary<string, string> formatDict = new Dictionary<string, string>();
		if(_priceIsVisible && _bundleForSale != null)
		{
			if(BoostManager.GetBoostInventoryCount(_bundleForSale.primaryOffer.GetItemAsBoost()) == 0)
			{
				string price = SharedManagers.transactionManager.TryGetCatalogItemPriceWithCurrencyAndFormat(_bundleForSale);
				if (!string.IsNullOrEmpty(price))
				{
					idToShow = buttonIDWithPrice;
					// The price form embeds the plain button text and the price through the {TEXT}
					// and {PRICE} tokens.
					formatDict.Add("{TEXT}", loc.GetLocalizedString(defaultButtonID));
					formatDict.Add("{PRICE}", price);
				}
			}
		}

		buttonText.text = loc.GetLocalizedString(idToShow, formatDict);
	}

	// ABTestable protocol

	public string GetABTestResourceID()
	{
		return "pricing_test";
	}

	public void ApplyABTestVariables(Dictionary<string, string> variables)
	{
		string strval;
		// When the variable is absent, the current setting and the label stay unchanged.
		if (variables.TryGetValue(ABTestVariableSKUPriceVisible, out strval))
		{
			ABTestManager.TryConvertValueAbsolute(strval, ref _priceIsVisible);
			UpdateText();
		}
	}
}
