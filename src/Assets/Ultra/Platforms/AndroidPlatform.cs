using UnityEngine;

/// <summary>
/// The platform on an Android device: the game's Java plug-in does the native work.
/// </summary>
public class AndroidPlatform : IPlatform
{
	private const string UnityPlayerClassName = "com.unity3d.player.UnityPlayer";
	private const string PlatformPluginClassName = "com.ea.peggle.PlatformPlugin";

	private AndroidJavaObject _activity;
	private AndroidJavaClass _plugin;

	public AndroidPlatform()
	{
		AndroidJavaClass unityPlayer = new AndroidJavaClass(UnityPlayerClassName);
		_activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		_plugin = new AndroidJavaClass(PlatformPluginClassName);
	}

	public bool DeviceHasGoogleAccount()
	{
		return _plugin.CallStatic<bool>("deviceHasGoogleAccount", _activity);
	}

	public string GetFullBundleVersion()
	{
		return Platform.GetBundleVersion() + " (Android)";
	}

	// The native dialog answers through UnitySendMessage to the FacebookManager's callback.
	public void ShowFBRequestDialog(string title, string message, string to, string data)
	{
		_plugin.CallStatic("showFBRequestDialog", _activity, title, message, to, data,
			FacebookManager.StaticInstanceName, FacebookManager.FacebookCallbackName);
	}

	public void Vibrate(string pattern)
	{
		_plugin.CallStatic("vibrate", _activity, pattern);
	}

	public void RegisterRemoteNotifications()
	{
		_plugin.CallStatic("registerRemoteNotifications", _activity);
	}

	public void Resume()
	{
		_plugin.CallStatic("resume", _activity);
	}

	public void CleanUp()
	{
		_plugin.CallStatic("cleanUp", _activity);
	}
}
