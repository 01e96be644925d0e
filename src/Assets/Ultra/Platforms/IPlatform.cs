/// <summary>
/// What differs between the device the game runs on (Android) and a desktop (Windows).
/// Platform holds the common part and hands these calls to the implementation PlatformDecider picked.
/// </summary>
public interface IPlatform
{
	string GetFullBundleVersion();
	void ShowFBRequestDialog(string title, string message, string to, string data);
	void Vibrate(string pattern);
	void RegisterRemoteNotifications();
	void Resume();
	void CleanUp();
}
