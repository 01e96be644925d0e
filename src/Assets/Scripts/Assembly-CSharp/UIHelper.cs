/*
 * Gates the coin store. ShowPurchaseDialog instantiates storeFrontPrefab and hands it the purchase
 * callbacks only when purchases are enabled, a network connection is found and the catalog is
 * ready for sale. Otherwise it shows a native alert and returns.
 */
using System;
using UnityEngine;

public class UIHelper : MonoBehaviour 
{
	private const string ErrorTitleLocalizationID = "TransactionErrorTitle";
	private const string ConnectErrorLocalizationID = "TransactionErrorConnectAndroid";
	private const string AccountErrorLocalizationID = "TransactionErrorAccountAndroid";

	public GameObject storeFrontPrefab;

	public bool canShowPurchaseDialog
	{
		get { return _canShowPurchaseDialog; }
		set { _canShowPurchaseDialog = value; }
	}
	private bool _canShowPurchaseDialog = false;

	void Start()
	{
	}

	void Update()
	{
	}
	
	public void ShowPurchaseDialog(Action grantItemCallback, Action<string> failureCallback, Action<string> cancelCallback, Action<string> deferredCallback, bool reverseSale = true)
	{
		// The checks run in order and each runs only if the previous one passed, so when
		// canShowPurchaseDialog is false neither the network nor the catalog is queried.
		bool canShowDialog = canShowPurchaseDialog;
		if (canShowDialog)
		{
			// Do we even have network access? If not we can't proceed.
			canShowDialog = NetworkHelper.CheckForActiveNetworkConnection(gameObject);
		}

		if (canShowDialog)
		{
			canShowDialog = SharedManagers.catalogManager.ReadyForSale();
		}

		if (!canShowDialog)
		{
			// Android purchasing requires an active Google account. Display an error if we don't have one.
			IPlatform app = Platform.GetPlatform();
			AndroidPlatform androidApp = app as AndroidPlatform;
			if (androidApp != null)
			{
				// On Android with no Google account, this account error replaces the generic one,
				// whichever check failed.
				if (!androidApp.DeviceHasGoogleAccount())
				{
					NativeAlertHelper.ShowNativeAlert(
					SharedManagers.localizationManager.GetLocalizedString(ErrorTitleLocalizationID),
					SharedManagers.localizationManager.GetLocalizedString(AccountErrorLocalizationID), gameObject);
					return;
				}
			}

			// Any other failure, including a catalog that is not ready, shows this network error.
			NativeAlertHelper.ShowNativeAlert(string.Empty, SharedManagers.localizationManager.GetLocalizedString("MTX_NETWORK_ERROR"), gameObject);
			return;
		}

		// We can actually show the store to the user.
		GameObject go = Instantiate(storeFrontPrefab) as GameObject;
		CoinStoreFront storeFront = go.GetComponent<CoinStoreFront>();
		storeFront.ShowDialog(grantItemCallback, failureCallback, cancelCallback, deferredCallback, reverseSale);
	}
}
