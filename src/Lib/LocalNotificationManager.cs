/*
 * Wraps an Android Java plugin that schedules, counts, cancels and receives local notifications.
 * GetInstance creates a single instance on demand on a persistent GameObject. Its Awake looks up
 * the current Unity activity and the plugin class, then registers this object's name so the plugin
 * can call LocalNotificationReceived back. Scheduling depends on a setting kept in
 * PersistedDataManager, accepts only AndroidNotificationData and uses its numeric category as the
 * notification ID. Incoming notifications are parsed from JSON into a LocalNotificationData and
 * handed to OnLocalNotifications subscribers, and pause and resume are passed on to the plugin.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using MiniJSON;
using UnityEngine;


public class LocalNotificationManager : MonoBehaviour 
{
	public const string staticInstanceName = "_localNotificationManager";	// name of the gameobject associated with us
	
	public class LocalNotificationData
	{
		public int numericCategory;
		/// <summary>
		/// Holds string keys and values; the Clone methods cast it to
		/// Dictionary&lt;string,string&gt;, and LocalNotificationReceived fills it with the
		/// userData and category entries.
		/// </summary>
		public IDictionary userInfo;
		
		public LocalNotificationData()
		{
			userInfo = null;
		}
		
		public LocalNotificationData(int numericCategory)
		{
			this.numericCategory = numericCategory;
			this.userInfo = null;
		}
	}
	
	public class AndroidNotificationData : LocalNotificationData
	{
		public string title;		//	Title of the notification 
		public string subtitle;		//	Subtitles of the notification 
		public string ticker;		//	Ticker text at top of the notification (if supported) 
		public int waitTimeInSeconds;	//	Wait time before displaying the notification (if 0, notification is an immediate notification)
		
		public AndroidNotificationData() 
		{
			// This space intentionally left blank
		}
		
		public AndroidNotificationData(string title, string subtitle, string ticker, int numericCategory, int waitTimeInSeconds)
			: base(numericCategory)
		{
			this.title = title;
			this.subtitle = subtitle;
			this.ticker = ticker;
			this.waitTimeInSeconds = waitTimeInSeconds;
		}
		
		public static AndroidNotificationData Clone(AndroidNotificationData original)
		{
			// Copies every field; userInfo gets a new dictionary rather than sharing the
			// original's.
			AndroidNotificationData clone = new AndroidNotificationData()
			{
				title = original.title,
					subtitle = original.subtitle,
					ticker = original.ticker,
					numericCategory = original.numericCategory,
					waitTimeInSeconds = original.waitTimeInSeconds,
					userInfo = (original.userInfo == null) ? null : CloneDictionaryCloningValues((Dictionary<string,string>)original.userInfo),
			};
			return clone;
		}
	}
	
	public class iOSNotificationData : LocalNotificationData
	{
		public string content;
		public int badgeNum;
		public string ringtoneName;
		public string action;
		public int waitTimeInSeconds;
		
		public iOSNotificationData() 
		{
			// This space intentionally left blank
		}
		
		public iOSNotificationData(string content, int badgeNum, string ringtoneName, string action, int numericCategory, int waitTimeInSeconds)
			: base(numericCategory)
		{
			this.content = content;
			this.badgeNum = badgeNum;
			this.ringtoneName = ringtoneName;
			this.action = action;
			this.waitTimeInSeconds = waitTimeInSeconds;
		}
		
		public static iOSNotificationData Clone(iOSNotificationData original)
		{
			iOSNotificationData clone = new iOSNotificationData()
			{
				content = original.content,
					badgeNum = original.badgeNum,
					ringtoneName = original.ringtoneName,
					action = original.action,
					userInfo = (original.userInfo == null) ? null : CloneDictionaryCloningValues((Dictionary<string,string>)original.userInfo),
					numericCategory = original.numericCategory,
					waitTimeInSeconds = original.waitTimeInSeconds,
			};
			return clone;
		}
	}
	
	public enum NotificationCategory
	{
		LivesFull = 1,		// Note: because these can be used in either android or iOS, we leave 0 to mean "no explicit category" so we don't cancel everything.
		CrewGateReady = 2,
	}
	
	public delegate void OnLocalNotificationEvent(LocalNotificationData notifData);
	public event OnLocalNotificationEvent OnLocalNotifications;

	public static Dictionary<TKey,TValue> CloneDictionaryCloningValues<TKey,TValue>(Dictionary<TKey,TValue> original) where TValue : ICloneable
	{
		// Keeps the original's capacity and key comparer, and calls Clone on each value; for
		// string values, Clone returns the same instance.
		Dictionary<TKey,TValue> newDictionary = new Dictionary<TKey,TValue>(original.Count, original.Comparer);
		foreach (KeyValuePair<TKey,TValue> entry in original)
		{
			newDictionary.Add(entry.Key, (TValue) entry.Value.Clone());
		}
		return newDictionary;
	}



	/// <summary>
	/// Private so that instances come only through AddComponent, as in GetInstance.
	/// </summary>
	private LocalNotificationManager() 
	{
	}
	
	void Awake()
	{
		// Order matters: RegisterForEvents calls into localNotificationPluginClass, which
		// GetAndroidLocalNotificationPlugin assigns.
		GetAndroidLocalNotificationPlugin();
		RegisterForEvents();
	}
	
	
	private static LocalNotificationManager _instance = null;
	public static LocalNotificationManager GetInstance()
	{
		if (_instance == null)
		{
			// The object is named staticInstanceName, and Awake, which runs inside AddComponent,
			// registers that name with the plugin as the callback target.
			GameObject localNotifGO = new GameObject(staticInstanceName);
			
			// Keeps the manager and its registration alive across scene loads.
			DontDestroyOnLoad(localNotifGO);
			_instance = localNotifGO.AddComponent<LocalNotificationManager>();
		}
		
		return _instance;
	}
	
	public bool IsLocalNotificationEnabled()
	{
		return PersistedDataManager.instance.IsLocalNotificationEnabled();
	}
	
	// this one stores the setting in PersistedData
	public void EnableLocalNotfication(bool enabled)
	{
		PersistedDataManager.instance.SetLocalNotificationEnabled(enabled);
	}
	
	public int GetLocalNotificationCount()
	{
		return localNotificationPluginClass.CallStatic<int>("GetNotificationCount", activityInstance);
	}
	
	public void ScheduleLocalNotification(LocalNotificationData localNotif, int timeOffsetInSeconds = 0)
	{
		// When the user setting is off, the call returns silently, before even the null check.
		if (!IsLocalNotificationEnabled())
		{
			return;
		}
		
		if (localNotif == null)
		{
			PDebug.LogError("Notification couldn't be scheduled. Input localNotif was NULL.");
			return;
		}
		
		// Only the Android data type can be scheduled here; iOS data is rejected with an error.
		if (localNotif is iOSNotificationData)
		{
			// don't actually change anything, this is just to avoid compiler warnings about unused variable.
			iOSNotificationData iOSNotifData = (iOSNotificationData) localNotif; 
			
			PDebug.LogError("iOSLocalNotificationData is used on non-iOS platform");
		}
		else if (localNotif is AndroidNotificationData)
		{
			AndroidNotificationData androidNotifData = (AndroidNotificationData) localNotif;
			
			if (androidNotifData.waitTimeInSeconds < 0)
			{
				PDebug.Log("A notitication cannot have a negative wait time, setting it to Zero");
				// This changes the caller's object, not just the value that is sent.
				androidNotifData.waitTimeInSeconds = 0;
			}

			// The delay sent is the clamped wait plus timeOffsetInSeconds; e.g. a wait of 60 with
			// an offset of 30 schedules the notification in 90 s. The category is passed both as
			// text and as the requested ID.
			int notificationID = localNotificationPluginClass.CallStatic<int>("ScheduleLocalNotification", activityInstance, androidNotifData.waitTimeInSeconds + timeOffsetInSeconds, androidNotifData.title, androidNotifData.subtitle, androidNotifData.ticker, androidNotifData.numericCategory.ToString(), androidNotifData.numericCategory);
			// -1 from the plugin means nothing was scheduled.
			if (notificationID == -1)
			{
				PDebug.LogWarning("Notification couldn't be scheduled, likely you are playing on a platform that doesn't support notifications.");
				return;
			}
			
			// A nonzero category must come back as the ID; with category 0, any returned ID is
			// accepted.
			if (androidNotifData.numericCategory != 0 && notificationID != androidNotifData.numericCategory)
			{
				PDebug.LogError("Android ScheduleLocalNotification returned invalid notification ID. Input: " + androidNotifData.numericCategory + " output: " + notificationID);
				return;
			}
				
			PDebug.Log("Created notification, ID: " + notificationID);
		}
		else
		{
			PDebug.LogError("Notification couldn't be scheduled. Input localNotif was neither iOS Data nor Android Data.");
		}
	}
	
	public void CancelAllLocalNotifications()
	{
		localNotificationPluginClass.CallStatic("CancelAllNotifications", activityInstance);
	}
	
	public void CancelLocalNotficationCategory(int numericCategory)
	{
		// The plugin returns how many notifications it cancelled for that category.
		int numCanceled = localNotificationPluginClass.CallStatic<int>("CancelNotification", activityInstance, numericCategory);		
		PDebug.Log("Found " + numCanceled + " notifications to cancel for category " + numericCategory);
	}
	
	public void ClearReceivedNotifications()
	{
		localNotificationPluginClass.CallStatic("ClearReceivedNotifications", activityInstance);
	}
	
	// ----------------------------------------------------------------
	
	private void GetAndroidLocalNotificationPlugin()
	{
		AndroidJavaClass activityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		activityInstance = activityClass.GetStatic<AndroidJavaObject>("currentActivity");
		PDebug.Assert(activityInstance != null,"Java currentActivity was null");
		
		localNotificationPluginClass = new AndroidJavaClass(LocalNotificationPluginPackageName);
		PDebug.Assert(localNotificationPluginClass != null,"Java plugin classcom.ea.local_notification_scheduler.LocalNotificationScheduler not found");
	}
	
	private void RegisterForEvents()
	{
		// The plugin receives the GameObject name and the method name, and calls
		// LocalNotificationReceived with a JSON string.
		localNotificationPluginClass.CallStatic("RegisterLocalNotificationCallback", gameObject.name, "LocalNotificationReceived");
	}
	
	private const string LocalNotificationPluginPackageName = "com.ea.local_notification_scheduler.LocalNotificationScheduler";
	
	public const string categoryKey = "category";
	public const string androidUserDataKey = "userData";
	
	private AndroidJavaObject activityInstance;
	private AndroidJavaClass localNotificationPluginClass;
	
	// Callback from the Android plugin
	private void LocalNotificationReceived(string jsonData)
	{
		PDebug.Log("Got a Local Notfication Callback: " + jsonData);
		
		Dictionary<string, string> userInfo = new Dictionary<string, string>();
		
		var receivedLocalNotificationData = MiniJSON.Json.Deserialize(jsonData) as Dictionary<string, object>;	// object is one of IDictionary, IList, string, double, bool or null
		// Input that does not parse to a JSON object is ignored, and no event fires.
		if (receivedLocalNotificationData != null)
		{
			LocalNotificationData notifData = new LocalNotificationData();
			
			if (receivedLocalNotificationData.ContainsKey(androidUserDataKey))
			{
				// The value is cast straight to string, so userData is expected to arrive as a
				// JSON string.
				userInfo.Add(androidUserDataKey, (string) receivedLocalNotificationData[androidUserDataKey]);
			}
			else
			{
				PDebug.LogError("Received local notification witho no \"userData\" field.");
			}
			
			if (receivedLocalNotificationData.ContainsKey(categoryKey))
			{
				userInfo.Add(categoryKey, receivedLocalNotificationData[categoryKey].ToString());
				
				// categoryKey might come over the wire as a long or a string... so parse its text to get an int in all cases.
				int categoryNum;
				// E.g. a category received as the number 2 becomes "2" and parses to 2, while text
				// that is not an integer gives 0, the no-category value.
				notifData.numericCategory = int.TryParse(receivedLocalNotificationData[categoryKey].ToString(), out categoryNum) ? categoryNum : 0;
			}
			else
			{
				PDebug.LogError("Received local notification without \"category\" field.");
			}

			// Missing fields are only logged: the event still fires, with numericCategory left at
			// 0 and userInfo lacking that key.
			notifData.userInfo = userInfo;
			
			// now call global listeners
			if (OnLocalNotifications != null)
			{
				// Subscribers receive the base LocalNotificationData type, not the Android or iOS
				// data types.
				OnLocalNotifications(notifData);
			}
		}
	}
	
	
	private void UnregisterForEvents()
	{
	}
	
	void Start()
	{
	}
	
	void OnApplicationPause(bool pauseStatus)
	{
		if (pauseStatus)
		{
			// These calls tell the plugin whether the app is in the foreground; unlike the other
			// calls, they do not pass the activity.
			localNotificationPluginClass.CallStatic("ActivityPaused");
		}
		else
		{
			localNotificationPluginClass.CallStatic("ActivityResumed");
		}
	}


	void Update()
	{
	}
	
	public string GetLocalizedNotificationText( NotificationCategory type )
	{
		string result = string.Empty;
		
		// Maps each category to its localization key; any other value gives an empty string.
		switch (type)
		{
			case NotificationCategory.CrewGateReady:
			{
				result = LocalizationManager.GetInstance().GetLocalizedString("LocalNotificationCrewGateReady", null);
				break;
			}
			case NotificationCategory.LivesFull:
			{
				result = LocalizationManager.GetInstance().GetLocalizedString("LocalNotificationLivesFull", null);
				break;
			}
			default:
			{
				result = string.Empty;
				break;
			}
		}
		return result;
	}
}
