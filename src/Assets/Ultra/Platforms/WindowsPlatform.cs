using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The platform off a device (the editor / a desktop): no vibration motor, no push service and no native
/// Facebook dialog, so app requests go through the Facebook SDK and are reported the way the native dialog does.
/// </summary>
public class WindowsPlatform : IPlatform
{
	public string GetFullBundleVersion()
	{
		return Platform.GetBundleVersion() + " (Windows)";
	}

	public void ShowFBRequestDialog(string title, string message, string to, string data)
	{
		string[] recipients = string.IsNullOrEmpty(to) ? null : to.Split(',');
		FB.AppRequest(message, recipients, string.Empty, (string[])null, (int?)null, data, title,
			result => ReportFBRequestResult(result));
	}

	// Same answer as the native dialog: "sent;<requestId>;<id,id,...>", "request_cancelled" or "network_error".
	private void ReportFBRequestResult(FBResult result)
	{
		string answer = "network_error";
		if (result != null && string.IsNullOrEmpty(result.Error))
		{
			answer = "request_cancelled";
			Dictionary<string, object> parsed = (result.Text != null) ? MiniJSON.Json.Deserialize(result.Text) as Dictionary<string, object> : null;
			if (parsed != null && parsed.ContainsKey("request") && parsed.ContainsKey("to"))
			{
				List<object> recipients = parsed["to"] as List<object>;
				if (recipients != null && recipients.Count > 0)
				{
					answer = "sent;" + parsed["request"] + ";" + string.Join(",", recipients.ConvertAll(r => r.ToString()).ToArray());
				}
			}
		}

		GameObject facebookManager = GameObject.Find(FacebookManager.StaticInstanceName);
		if (facebookManager != null)
		{
			facebookManager.SendMessage(FacebookManager.FacebookCallbackName, answer);
		}
	}

	public void Vibrate(string pattern)
	{
		PDebug.Log("<WindowsPlatform> No vibration on this platform: " + pattern);
	}

	public void RegisterRemoteNotifications()
	{
		PDebug.Log("<WindowsPlatform> No remote notifications on this platform");
	}

	public void Resume()
	{
		// Nothing native to wake up on a desktop.
	}

	public void CleanUp()
	{
		// Nothing native to release on a desktop.
	}
}
