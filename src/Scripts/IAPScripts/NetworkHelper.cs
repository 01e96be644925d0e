using UnityEngine;

public static class NetworkHelper
{
	private const string NoNetworkTitleKey = "ConnectionErrorTitle";
	private const string NoNetworkMessageKey = "ConnectionErrorNoNetwork";

	/// <summary>
	/// True if the device has a network connection; if not and showAlert is set, the no-network alert is shown.
	/// </summary>
	public static bool CheckForActiveNetworkConnection(GameObject alertTarget, bool showAlert = true)
	{
		bool connected = Application.internetReachability != NetworkReachability.NotReachable;

		if (!connected && showAlert)
		{
			LocalizationManager localizationManager = LocalizationManager.GetInstance();
			NativeAlertHelper.ShowNativeAlert(
				localizationManager.GetLocalizedString(NoNetworkTitleKey),
				localizationManager.GetLocalizedString(NoNetworkMessageKey),
				alertTarget);
		}

		return connected;
	}
}
