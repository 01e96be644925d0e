using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The OS alert box. One alert is shown at a time (later ones wait behind it); the shown one is Pending.
/// Answer(ok) presses its OK (or other) button: the button's method is sent to the target by name, with the
/// button's label as the argument.
/// </summary>
public static class NativeAlertHelper
{
	public const string OkButton = "OK";
	public const string OtherButton = "Cancel";

	public class Alert
	{
		public string title;
		public string message;
		public GameObject target;
		public string okMethod;
		public string otherMethod;
		public string[] buttons;
	}

	private static Queue<Alert> _alerts = new Queue<Alert>();

	/// <summary>The alert on screen, or null.</summary>
	public static Alert Pending
	{
		get { return (_alerts.Count > 0) ? _alerts.Peek() : null; }
	}

	public static void ShowNativeAlert(string title, string message, GameObject target, string okMethod = "", string otherMethod = "")
	{
		Alert alert = new Alert();
		alert.title = title;
		alert.message = message;
		alert.target = target;
		alert.okMethod = okMethod;
		alert.otherMethod = otherMethod;
		alert.buttons = string.IsNullOrEmpty(otherMethod) ? new string[] { OkButton } : new string[] { OkButton, OtherButton };

		_alerts.Enqueue(alert);
		if (_alerts.Count == 1)
		{
			Print(alert);
		}
	}

	/// <summary>Presses OK (true) or the other button (false) on the pending alert.</summary>
	public static void Answer(bool ok)
	{
		if (_alerts.Count == 0)
		{
			return;
		}

		Alert alert = _alerts.Dequeue();
		bool moreWaiting = _alerts.Count > 0;

		string method = ok ? alert.okMethod : alert.otherMethod;
		if (!string.IsNullOrEmpty(method) && alert.target != null)
		{
			alert.target.SendMessage(method, ok ? OkButton : OtherButton);
		}

		if (moreWaiting)
		{
			Print(_alerts.Peek());
		}
	}

	private static void Print(Alert alert)
	{
		Debug.Log("[ALERT] " + alert.title + " | " + alert.message + " [" + string.Join("] [", alert.buttons) + "]");
	}
}
