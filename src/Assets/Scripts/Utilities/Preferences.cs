/*
 * Named on/off player settings stored through PersistedDataManager. A static constructor writes
 * and saves defaults the first time the class is used with no stored preferences; setters save at
 * once and then raise OnPreferenceSet so listeners see the new value.
 */
using UnityEngine;
using System.Collections.Generic;

public class Preferences {
	//preferences
	public const string tapToShoot						= "Tap to shoot";
	public const string zoomOnHold						= "Zoom on hold";
	public const string showFullGuide					= "Show full guide";
	public const string useSmallerBall					= "Use smaller ball";
	public const string decelerateOnSlowPan				= "Decelerate on slow pan";
	public const string decelerateOnSlowWheelPan		= "Decelerate on slow wheel pan";
	public const string enableSound						= "Enable sound";
	public const string enableMusic						= "Enable music";
	public const string showFramerate					= "Show framerate";
	public const string showDebugDisplay				= "Show debug display";
	public const string autoCompleteTransactions		= "Auto-complete transactions";
	public const string detailedScoreInfoLogs           = "Detailed score info logs";
	public const string drawHitBoxes					= "Draw hit boxes";
	public const string getLivesNotifications			= "Get full lives notifications";

	/// <summary>
	/// Runs once, before first use of a static member other than the const keys, which are inlined
	/// and do not trigger it.
	/// </summary>
	static Preferences() {
		// If at least one preference is stored, none of the defaults are written, even for keys
		// that are missing.
		if(PersistedDataManager.instance.GetPreferencesCount() <= 0) {
			SetDefaultPreferences();
			PersistedDataManager.instance.Save();
		}
	}

	public static event System.Action<string, bool> OnPreferenceSet;

	public static void SetDefaultPreferences() {
		PersistedDataManager persistedData = PersistedDataManager.instance;
		persistedData.SetPreference(tapToShoot, true);
		persistedData.SetPreference(zoomOnHold, true);
		persistedData.SetPreference(enableSound, true);
		persistedData.SetPreference(enableMusic, true);
		persistedData.SetPreference(showFullGuide, false);
		persistedData.SetPreference(decelerateOnSlowPan, true);
		persistedData.SetPreference(decelerateOnSlowWheelPan, true);
		persistedData.SetPreference(useSmallerBall, false);
		persistedData.SetPreference(showFramerate, false);
		persistedData.SetPreference(showDebugDisplay, false);
		persistedData.SetPreference(autoCompleteTransactions, false);
		persistedData.SetPreference(detailedScoreInfoLogs, false);
		persistedData.SetPreference(drawHitBoxes, false);
		persistedData.SetPreference(getLivesNotifications, false);
	}

	/// <summary>
	/// Same lookup as GetPreference.
	/// </summary>
	public static bool Should(string key) {
		return PersistedDataManager.instance.GetPreference(key);
	}

	public static bool GetPreference(string key) {
		return PersistedDataManager.instance.GetPreference(key);
	}

	/// <summary>
	/// Stored, then saved, then announced, so a listener reading the value back sees it already
	/// saved.
	/// </summary>
	public static void SetPreference(string key, bool value) {
		PersistedDataManager.instance.SetPreference(key, value);
		PersistedDataManager.instance.Save();
		if (OnPreferenceSet != null) {
			OnPreferenceSet(key, value);
		}
	}

	public static void Toggle(string key) {
		// Goes through SetPreference, so a toggle also saves and raises the event.
		SetPreference(key, !GetPreference(key));
	}

	public static Dictionary<string, bool> GetPreferences() {
		return PersistedDataManager.instance.GetPreferences();
	}
}
