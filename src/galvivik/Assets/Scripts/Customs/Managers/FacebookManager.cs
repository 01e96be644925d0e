using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.MiniJSON;

public class FacebookManager : MonoBehaviour
{
	private const string APPID_TEST = "YOUR_FACEBOOK_TEST_APP_ID";
	private const string APPID_LIVE = "YOUR_FACEBOOK_LIVE_APP_ID";
	
	private const string MessageTextRequestLife	= "FacebookMessageTextRequestLife";
	private const string MessageTextGrantLife 	= "FacebookMessageTextGrantLife";
	private const string MessageTextReturnLife 	= "FacebookMessageTextReturnLife";
	private const string MessageTextRequestCrew	= "FacebookMessageTextRequestCrew";
	private const string MessageTextGrantCrew 	= "FacebookMessageTextGrantCrew";
	
	private const string ConnectErrorTitle	= "ConnectionErrorTitle";
	private const string ConnectErrorText	= "ConnectionErrorFacebookDown";

	
	public event Action<bool> OnLoginChanged;
	public event Action OnDeepLinkContainsRequests;
	
	public event Action OnFacebookInit;
	public event Action OnLoginFailed;
	
	public event Action OnFriendsDataAvailable;
	
	//************************************************************************************
	// Constants

	#region Constants
	public const string FB_USER_CURRENCY			= "user_currency";
	public const string FB_CURRENCY_EXCHANGE		= "currency_exchange";
	public const string FB_CURRENCY_EXCHANGE_INVERSE= "currency_exchange_inverse";
	public const string FB_USD_EXCHANGE 			= "usd_exchange";
	public const string FB_USD_EXCHANGE_INVERSE		= "usd_exchange_inverse";
	public const string FB_CURRENCY_OFFSET			= "currency_offset";
	#endregion
	
	//************************************************************************************
	// Managed Static Instance Variables
	
	#region Managed Static Instance Variables
	public bool incentivisedLoginEnabled {get;set;}
	public int incentivisedValue {get;set;}
	
	public const string StaticInstanceName          = "_facebookManager";
	public const string FacebookCallbackName		= "AndroidNativeAppRequestCallback";
	private static bool _bInit						= false;
	private static FacebookManager _instance;
	#endregion
	
	//************************************************************************************
	// Single instance manager
	
	#region Single instance manager
	public static FacebookManager GetInstance()
	{
		if(FacebookManager._instance == null)
		{
			GameObject createdGameObject = new GameObject(FacebookManager.StaticInstanceName);
			GameObject.DontDestroyOnLoad(createdGameObject);
			FacebookManager._instance = createdGameObject.AddComponent<FacebookManager>();
		}
		return FacebookManager._instance;
	}	
	
	// Private constructor so that no instances can be made except for the one single instance.
	private FacebookManager()
	{
		incentivisedLoginEnabled 	= SharedManagers.GetSelf().defaultIncentivisedLoginEnabled;
		incentivisedValue 			= 0;
	}
	#endregion
	
//*************************************************************************************************************
	
	// Following methods are used by the Facebook SDK.
	#region Facebook SDK methods
	public bool IsFBInitialized()
	{
		return FacebookManager._bInit;
	}
	#endregion
	
	#region Properties
	[SerializeField] public int minutesBetweenRequestPolls = 5;
	
	public static string FakeBjornFacebookID = "FakeBjornFacebookID";
	
	private string 							fbUserId;
	private Dictionary<string, object> 		fbUserProfile;
	private Dictionary<string, object> 		fbUserFriends;
	private List<string>					fbAllFriendIds;
	private List<string> 					fbAppFriendIds;
	private List<string> 					fbNonAppFriendIds;
	private bool							fbUserFriendsReady;
	string 									telemetryLocation = string.Empty;
	bool 									deeplinkFromRequest;
	
	public float MinRequestMeUpdateInterval = 15.0f;
	private float _lastRequestMeCall = float.MinValue;
	
	private const string connectDescriptor = "CONNECT";
	#endregion
	
	//************************************************************************************
	
	private void Start()
	{
		// Initialize Facebook
		string appID;
		if(Platform.GetServerEnv() == EPlatform_Server_Environment.Server_Environment_Live)
		{
			appID = APPID_LIVE;
		}
		else
		{
			appID = APPID_TEST;
		}
		if(!_bInit)
		{
			_bInit = true;
			fbUserFriendsReady = false;
			FB.Init(FBInit, appID, true, true, true, false, true, FBOnUnityPause);
		}
		
		_cachedMessages = new List<MessageData>();
		_lastMessagePollTime = DateTime.MinValue;
		fbAllFriendIds = new List<string>();
		fbAppFriendIds = new List<string>();
		fbNonAppFriendIds = new List<string>();
	}
	
	// This callback gets fired by Facebook as soon as the SDK has finished loading.
	public void FBInit()
	{
		PDebug.Log("<Facebook> Facebook Init");
		
		if(FB.IsLoggedIn)
		{
			PDebug.Log("<Facebook> Facebook Already Logged In");
			RequestMe();
		}
		
		FB.GetDeepLink(ProcessDeeplink);
	
		if(OnFacebookInit != null)
		{
			OnFacebookInit();
		}
		
		LifeManager.instance.OnFBInit();
	}
	
	private void OnApplicationPause(bool paused)
	{
	}
	
	private void ProcessDeeplink(FBResult response)
	{
		deeplinkFromRequest = false;
		if (response.Text != null)
		{
			PDebug.Log("Deep Link: " + response.Text);
			Uri uri = null;
			try
			{
				uri = new Uri(response.Text); // this should throw UriFormatException if invalid
			}
			catch(UriFormatException)
			{
				PDebug.Log("FB deeplink not a valid Uri. Response text: " + response.Text);
				return;
			}
			if (uri != null)
			{
				if(!string.IsNullOrEmpty(uri.Fragment) || !string.IsNullOrEmpty(uri.Query))
				{
					if(OnDeepLinkContainsRequests != null)
					{
						OnDeepLinkContainsRequests();
					}
					deeplinkFromRequest = true;
				}
			}
		}
	}
	
	public bool IsDeeplinkFromRequest()
	{
		return deeplinkFromRequest;
	}
	
//*************************************************************************
	// FACEBOOK ACTIONS
//*************************************************************************
	
	#region Facebook Log In/Out
	public void FBLogin(string location)
	{
		telemetryLocation = location;
		if(!FB.IsLoggedIn)
		{
			if(NetworkHelper.CheckForActiveNetworkConnection(this.gameObject, true))	// display alert if missing network connection
			{
				FB.Login ("basic_info,user_friends", LoginCallback);
			}
			else
			{
				// network check failed and showed alert. Exit.
				StartCoroutine(ForceFailedLogin());
			}
		}
		else
		{
			RequestMe();
		}
	}
	
	private IEnumerator ForceFailedLogin()
	{
		// doesn't need to be a random amount of time.
		yield return new WaitForSeconds(0.1f);
		if(!FB.IsLoggedIn)
		{
			if(OnLoginFailed != null)
			{
				OnLoginFailed();
			}
		}
	}
	
	public void LoginCallback(FBResult result)
	{
		if(FB.IsLoggedIn)
		{
			PDebug.Log ("<Facebook> Facebook Logged In Successfully");
			RequestMe();
		}
		else
		{
			PDebug.Log ("<Facebook> Facebook Login Failed: " + result.Error);
			NativeAlertHelper.ShowNativeAlert(
				SharedManagers.localizationManager.GetLocalizedString(ConnectErrorTitle), 
				SharedManagers.localizationManager.GetLocalizedString(ConnectErrorText), 
				this.gameObject, string.Empty, string.Empty);
			MetricsManager.SendEADPCustomEvents("2645", telemetryLocation, connectDescriptor, "FAIL", string.Empty, string.Empty, string.Empty, false);
			MetricsManager.telemetry_rloc = telemetryLocation;
			MetricsManager.telemetry_revt = "FBCONNECT";
			MetricsManager.telemetry_rsvt = "CONNECT";
			MetricsManager.telemetry_rslt = "FAIL";
			MetricsManager.telemetry_fbcr = "+1 Life";
			MetricsManager.telemetry_rtyp = string.Empty;
			MetricsManager.telemetry_rqid = string.Empty;
			MetricsManager.telemetry_rqrid = string.Empty;
			MetricsManager.SendCopernicusSocialData();
			telemetryLocation = string.Empty;
			if(OnLoginFailed != null)
			{
				OnLoginFailed();
			}
		}
	}
	
	public void FBLogout()
	{
		fbUserId = null;
		FB.Logout();
		OnLoggedOut();
	}
	
	public void FBOnUnityPause(bool isUnityShown)
	{
		PDebug.Log ("<Facebook> OnUnityPause");
	}
	#endregion

#region Facebook Info Checks
	public bool IsFBLoggedIn()
	{
		return FB.IsLoggedIn;
	}
	
    public string GetFBID()
    {
		return fbUserId;
    }
    #endregion

	#region Facebook Login/Out callbacks
	private void OnLoggedIn()
	{
		PDebug.Log("FacebookManager.OnLoggedIn");
		fbUserId = FB.UserId;
		if(OnLoginChanged != null)
		{
			OnLoginChanged(true);
		}
		
		PDebug.Log ("<Facebook> User ID: " + fbUserId);
		PDebug.Log ("<Facebook> User First Name: " + GetFBUserProfileInfo("first_name") );
		MetricsManager.telemetry_fb = true;
		MetricsManager.SendEADPCustomEvents("2645", telemetryLocation, connectDescriptor, "COMPLETE", string.Empty, "+1_Life", string.Empty, false);
		MetricsManager.telemetry_rloc = telemetryLocation;
		MetricsManager.telemetry_revt = "FBCONNECT";
		MetricsManager.telemetry_rsvt = "CONNECT";
		MetricsManager.telemetry_rslt = "COMPLETE";
		MetricsManager.telemetry_fbcr = "+1 Life";
		MetricsManager.telemetry_rtyp = string.Empty;
		MetricsManager.telemetry_rqid = string.Empty;
		MetricsManager.telemetry_rqrid = string.Empty;
		MetricsManager.SendCopernicusSocialData();
		
		// reset check Endure values on connect
		PersistedDataManager.instance.ClearEndureThrottles();
		PersistedDataManager.instance.SetFBID(fbUserId);
		LifeManager.instance.OnFBLoginChanged(true);
    }
	
    private void OnLoggedOut()
    {
		fbUserId = null;
		fbUserFriends = null;
		fbUserFriendsReady = false;
		fbUserProfile = null;
		fbAllFriendIds.Clear();
		fbAppFriendIds.Clear();
		fbNonAppFriendIds.Clear();
		PersistedDataManager.instance.SetFBID(null);
		LifeManager.instance.OnFBLoginChanged(false);
		
		if(OnLoginChanged != null)
		{
			OnLoginChanged(false);
		}
		MetricsManager.telemetry_fb = false;
		telemetryLocation = string.Empty;
				
		_cachedMessages.Clear();
		_lastMessagePollTime = DateTime.MinValue;
	}
	#endregion
	
	#region Me Request

	private void RequestMe()
	{
		if (Time.time - _lastRequestMeCall > MinRequestMeUpdateInterval)
		{
			PDebug.Log("<Facebook> Calling RequestMe");
			_lastRequestMeCall = Time.time;
			var query = "v1.0/me?fields=first_name,picture";
			FB.API(query, Facebook.HttpMethod.GET, ProcessMeData);
		}
		else
		{ 
			PDebug.Log("<Facebook> RequestMe call throttled due to rate limit");
		}
	}
	
	private void ProcessMeData(FBResult result)
	{
		PDebug.Log(result.Text);
		var dict = Json.Deserialize(result.Text) as Dictionary<string, object>;
		if (dict == null)
		{
			PDebug.LogError("Bad data received from FB /me");
		}
		else
		{
			fbUserProfile = dict;
			OnLoggedIn();
		}
		RequestFriends();
	}
	#endregion
	
	#region Friends Request
	private void RequestFriends()
	{
		Debug.Log("FacebookManager.RequestFriends");
		FB.API("v1.0/me/friends?fields=id,name,picture,installed,currency,locale", Facebook.HttpMethod.GET, ProcessFriendsData);
	}
	
	private void ProcessFriendsData(FBResult result)
	{
		Debug.Log("FacebookManager.ProcessFriendsData");
		Debug.Log("----------------------------------------");
		Debug.Log(result.Text);
		Debug.Log("----------------------------------------");
		
		var dict = Json.Deserialize(result.Text) as Dictionary<string, object>;
		if (dict == null)
		{
			PDebug.LogError("Bad data received from FB /me/friends");
		}
		else
		{
			object data;
			dict.TryGetValue("data", out data);
			List<object> friends = data as List<object>;
			if (friends == null)
			{
				PDebug.LogError("Bad data received from FB /me/friends");
				return;
			}
			fbUserFriends = new Dictionary<string, object>();
			fbAllFriendIds.Clear();
			fbAppFriendIds.Clear();
			fbNonAppFriendIds.Clear();
			for (int i = 0; i < friends.Count; i++) 
			{
				var frd = friends[i] as Dictionary<string, object>;
				object id;
				frd.TryGetValue("id", out id);
				object installed;
				frd.TryGetValue("installed", out installed);
				if (installed is bool && (bool)installed == true)
				{
					fbAppFriendIds.Add((string)id);
				} else {
					fbNonAppFriendIds.Add((string)id);
				}
				
				fbUserFriends.Add((string)id, frd);
				fbAllFriendIds.Add((string)id);
			}
			MetricsManager.telemetry_gf = fbAppFriendIds.Count;
			MetricsManager.telemetry_fbf = fbUserFriends.Count;
			fbUserFriendsReady = true;
			if(OnFriendsDataAvailable != null)
			{
				OnFriendsDataAvailable();
			}
		}
	}

	public string[] GetFBAppFriendsIds()
	{
		if(!fbUserFriendsReady)
		{
			return null;
		}
		string[] ret = new string[fbAppFriendIds.Count];
		fbAppFriendIds.CopyTo(ret,0);
		return ret;
	}

	public string[] GetFBNonAppFriendsIds()
	{
		if(!fbUserFriendsReady)
		{
			return null;
		}
		string[] ret = new string[fbNonAppFriendIds.Count];
		fbNonAppFriendIds.CopyTo(ret,0);
		return ret;
	}
	
	public string[] GetFBAllFriendsIds()
	{
		if(!fbUserFriendsReady)
		{
			return null;
		}
		string[] ret = new string[fbAllFriendIds.Count];
		fbAllFriendIds.CopyTo(ret,0);
		return ret;
	}
	#endregion
	
	#region Request Dialogs
	public void ShowRequestDialog(string title, string message, string data, bool appFriends)
	{
		string FriendsList = string.Empty;
		if(appFriends)
		{
			FriendsList = string.Join(",", GetFBAppFriendsIds() ?? new string[0]);
		}
		else
		{
			FriendsList = string.Join(",", GetFBNonAppFriendsIds() ?? new string[0]);
		}
		PDebug.Log ("Facebook > " + title);
		PDebug.Log ("Facebook > " + message);
		PDebug.Log ("Facebook > " + data);
		PDebug.Log ("Facebook > " + FriendsList);
		Platform.ShowFBRequestDialog (title, message, string.Empty, data);
	}
	#endregion

    #region Friend Data Request
    public bool IsFBUserFriendsDataAvailable()
    {		
		return fbUserFriendsReady;
	}

	public string GetFBFriendName(string fbUserId)
	{
		string name;
		bool param2;
		GetFBFriendData(fbUserId, "name", out name, out param2);	// name can be an empty string if param2 is false or not found at all
		if (param2)
		{
			return name;
		}
		return null;
	}

    public bool DoesFBFriendHaveAppInstalled(string fbUserId)
    {
        string value;
        bool isValid;
        GetFBFriendData(fbUserId, "installed", out value, out isValid);

        if (isValid)
        {
            return true;
        }

        return false;
    }

	public string GetFBFriendLocale(string fbUserId)
	{
		string name;
		bool param2;
		GetFBFriendData(fbUserId, "locale", out name, out param2);	// name can be an empty string if param2 is false or not found at all
		if (param2)
		{
			return name;
		}
		return null;
	}
	
	public string GetFBFriendPictureURL(string fbUserId, out bool isSilhouette)
	{
		string url;
		GetFBFriendData(fbUserId, "picture", out url, out isSilhouette);
		return url;
	}

	public string GetFBFriendCurrency(string fbUserId)
	{
		object objData = GetFBFriendDataObject( fbUserId, "currency");
		if (objData == null)
		{
			return null;
		}
		Dictionary<string, object> data = objData as Dictionary<string, object>;
		object rawCurrency;
		data.TryGetValue(FB_USER_CURRENCY, out rawCurrency);
		return (string)rawCurrency;
	}

	public object GetFBFriendDataObject( string fbUserId, string key )
	{
		if( !IsFBUserFriendsDataAvailable() )
		{
			return null;
		}

		object friendData;
		fbUserFriends.TryGetValue(fbUserId, out friendData);
		if (friendData == null)
		{
			return null;
		}

		object data;
		((Dictionary<string, object>)friendData).TryGetValue(key, out data);
		return data;
	}
	
	public void GetFBFriendData( string fbUserId, string key, out string param1, out bool param2 )
	{
		if( !IsFBUserFriendsDataAvailable() )
		{
			param1 = string.Empty;
			param2 = false;
		}
		else
		{
			object friendData;
			fbUserFriends.TryGetValue(fbUserId, out friendData);
			if (friendData == null)
			{
				param1 = string.Empty;
				param2 = false;
			}
			else
			{
				object data;
				((Dictionary<string, object>)friendData).TryGetValue(key, out data);
				
				if (data == null)
				{
					param1 = string.Empty;
					param2 = false;
				}
				else
				{
					if (key == "picture")
					{
						Dictionary<string, object> pictureData = (Dictionary<string, object>)data;
						object subData;
						pictureData.TryGetValue("data", out subData);
						if (subData == null)
						{
							param1 = string.Empty;
							param2 = false;
						}
						else
						{
							object url;
							((Dictionary<string, object>)subData).TryGetValue("url", out url);
							object silo;
							((Dictionary<string, object>)subData).TryGetValue("is_silhouette", out silo);
							
							param1 = (string)url;
							param2 = (bool)silo;
						}
					}
					else // Just put the friend data into the result, whatever that is
					{
						param1 = data.ToString();
						param2 = true;
					}
				}
			}
		}
    }
	
	public object GetFBUserProfileInfo( string key )
	{
		if(fbUserProfile == null)
		{
			return null;
		}

		object userData;
        fbUserProfile.TryGetValue(key, out userData);
        return userData;
	}
	#endregion

    #region App Request
	public delegate void FBRequestCallback(string rawJSON, Dictionary<string, object> parsedJSON);
    public delegate void RequestMessagesCallback(List<MessageData> messages);
    public delegate void FriendPictureLoadedCallback(string fbid, Texture texture);

    FBRequestCallback appRequestCallback;
    string appRequestTelemetryLocation;
    MessageData.RequestType appRequestType;
	
	public void ShowRequestDialogWithSpecificFriends(MessageData.RequestType requestType, string[] friendsList, string titleLocalizationID, string telemetryLocation)
	{
		appRequestTelemetryLocation = telemetryLocation;
		appRequestType = requestType;
		
		// need to use different titles for life vs crew requests
		string message = GetMessageText(requestType);
		string title = SharedManagers.localizationManager.GetLocalizedString(titleLocalizationID);
		Platform.ShowFBRequestDialog (title, message, String.Join(",", friendsList), requestType.ToString());
	}
	
	public void SendAppRequest(MessageData.RequestType requestType, string telemetryLocation, string[] recipients = null, FBRequestCallback callback = null) 
	{
		string message = GetMessageText(requestType);
		string actionType = requestType.ToString();
		string title = "Choose Friends";
		PDebug.Log("Sending request of type " + requestType.ToString());
		
		appRequestCallback = callback;
		appRequestTelemetryLocation = telemetryLocation;
		appRequestType = requestType;
		
		if (recipients == null || recipients.Length == 0)
		{
			ShowRequestDialog("Request", message, actionType, true);
		}
		else 
		{
			FB.AppRequest(message, recipients, string.Empty, (string[])null, (int?)null, actionType, title,
				OnFacebookRequestComplete);
		}
	}

	private void OnFacebookRequestComplete(FBResult result)
	{
		Dictionary<string, object> parsedJSON = null;

		if (result != null)
		{
			try
			{
				parsedJSON = Json.Deserialize(result.Text) as Dictionary<string, object>;
			}
			catch
			{
				PDebug.LogError("App Request returned invalid JSON: " + result.Text);
			}
			
			List<object> recipients = null;
			if (parsedJSON != null && parsedJSON.ContainsKey("to") && parsedJSON.ContainsKey("request"))
			{
				recipients = (List<object>)parsedJSON["to"];
			}

			if (recipients != null && recipients.Count != 0)
			{
				// The user sent a request - send telemetry events and record that this user has sent a request
				PersistedDataManager.instance.RecordUserHasSentFBRequest();
				
				// The mobile native telemetry method writes out one telemetry event per target rather than a single unified list
				// The server can actually do this also, so we won't do it mobile side either for code consistency.

				string requestId = (string)parsedJSON["request"];
				string recipientList = string.Join(",", recipients.ConvertAll(element => element.ToString()).ToArray());

				MetricsManager.SendEADPCustomEvents(
					"2647",
					appRequestTelemetryLocation,
					"SEND",
					"COMPLETE",
					appRequestType.ToString(),
					requestId,
					recipientList,
					false);
				MetricsManager.telemetry_rloc = appRequestTelemetryLocation;
				MetricsManager.telemetry_revt = "SEND";
				MetricsManager.telemetry_rsvt = string.Empty;
				MetricsManager.telemetry_rslt = "COMPLETE";
				MetricsManager.telemetry_rtyp = appRequestType.ToString();
				MetricsManager.telemetry_rqid = requestId;
				MetricsManager.telemetry_rqrid = recipientList;
				MetricsManager.SendCopernicusSocialData();
			}
			else
			{
				// No Request ID in response, means the user cancelled the app request
				MetricsManager.SendEADPCustomEvents(
					"2647",
					appRequestTelemetryLocation,
					"CANCEL",
					"COMPLETE",
					appRequestType.ToString(),
					string.Empty,
					string.Empty,
					false);
				MetricsManager.telemetry_rloc = appRequestTelemetryLocation;
				MetricsManager.telemetry_revt = "CANCEL";
				MetricsManager.telemetry_rsvt = string.Empty;
				MetricsManager.telemetry_rslt = "COMPLETE";
				MetricsManager.telemetry_rtyp = appRequestType.ToString();
				MetricsManager.telemetry_rqid = string.Empty;
				MetricsManager.telemetry_rqrid = string.Empty;
				MetricsManager.SendCopernicusSocialData();
			}
		}
		else
		{
			// Send telemetry event
			MetricsManager.SendEADPCustomEvents(
				"2647",
				appRequestTelemetryLocation,
				"SEND",
				"FAIL",
				appRequestType.ToString(),
				string.Empty,
				string.Empty,
				false);
			MetricsManager.telemetry_rloc = appRequestTelemetryLocation;
			MetricsManager.telemetry_revt = "SEND";
			MetricsManager.telemetry_rsvt = string.Empty;
			MetricsManager.telemetry_rslt = "FAIL";
			MetricsManager.telemetry_rtyp = appRequestType.ToString();
			MetricsManager.telemetry_rqid = string.Empty;
			MetricsManager.telemetry_rqrid = string.Empty;
			MetricsManager.SendCopernicusSocialData();
		}
		
		if (appRequestCallback != null)
		{
			appRequestCallback((result != null) ? result.Text : null, parsedJSON);
		}
		
		appRequestCallback = null;
		appRequestTelemetryLocation = string.Empty;
	}

	string GetMessageText(MessageData.RequestType requestType)
	{
		string messageIdLocalizationKey = string.Empty;
		switch(requestType)
		{
		case MessageData.RequestType.RequestLife:
			messageIdLocalizationKey = MessageTextRequestLife;
			break;
		case MessageData.RequestType.GrantLife:
			messageIdLocalizationKey = MessageTextGrantLife;
			break;
		case MessageData.RequestType.ReturnLife:
			messageIdLocalizationKey = MessageTextReturnLife;
			break;
		case MessageData.RequestType.RequestCrew:
			messageIdLocalizationKey = MessageTextRequestCrew;
			break;
		case MessageData.RequestType.GrantCrew:
			messageIdLocalizationKey = MessageTextGrantCrew;
			break;
		default:
			PDebug.LogError ("Invalid FB app request type "+requestType);
			break;
		}

		return SharedManagers.localizationManager.GetLocalizedString(messageIdLocalizationKey);
	}
	#endregion

	
	#region App & Other FB Requests
	public float GetSecondsToNextMessagesPollTime()
	{
		return (float) (this._lastMessagePollTime.AddMinutes(this.minutesBetweenRequestPolls) - DateTime.Now).TotalSeconds;
	}
	
	private List<MessageData> _cachedMessages;
	private RequestMessagesCallback _requestMessagesCallback;
	private DateTime _lastMessagePollTime;
	
	public void RequestMessages(RequestMessagesCallback callback, bool ignoreThrottle = false)
	{
		if (GetSecondsToNextMessagesPollTime() <= 0 || ignoreThrottle) // Make sure we aren't checking too often. Event checks will throttle our checks to prevent overload.
		{
			_requestMessagesCallback = callback;
			FB.API ("me/apprequests", Facebook.HttpMethod.GET, ProcessAppRequests);
			_lastMessagePollTime = System.DateTime.Now;
		}
		else
		{
			callback(_cachedMessages);
			_requestMessagesCallback = null;
		}
	}

	public void CancelRequestMessagesCallback()
	{
		_requestMessagesCallback = null;
	}
	
	public void CancelAppRequestCallback()
	{
		appRequestCallback = null;
	}
	#endregion

	private void ProcessAppRequests(FBResult result)
	{
		PDebug.Log(result.Text);
		var dict = (Dictionary<string, object>)MiniJSON.Json.Deserialize(result.Text);
		
		if (dict == null || !dict.ContainsKey("data"))
		{
			PDebug.LogError("Bad data received from FB /me/apprequests");
		}
		else
		{
			List<string> trackedIds = new List<string>();
			List<object> data = (List<object>)dict["data"];
			int len = data.Count;
			int deleteCount = 0;
			List<MessageData> appRequests = new List<MessageData>();
			for (int i = 0; i < len; i++)
			{
				var appRequest = (Dictionary<string, object>)data[i];
				string messageData = (string)appRequest["data"];
				string dateValue = (string)appRequest["created_time"];
				DateTime dateData = DateTime.Parse(dateValue);
				#if UNITY_EDITOR
				PDebug.Log("format: "+dateData.Year+"-"+dateData.Month+"-"+dateData.Day+"T"+dateData.Hour+":"+dateData.Minute+":"+dateData.Second);
				#endif
				MessageData.RequestType requestType = ((MessageData.RequestType)(int)Enum.Parse(typeof(MessageData.RequestType), messageData));
				Dictionary<string, object> sendingFriend = (Dictionary<string, object>) appRequest["from"];
				appRequests.Add(new MessageData ((string)appRequest["id"], requestType, (string)sendingFriend["name"], (string)sendingFriend["id"], dateData));
			}
			
			_cachedMessages = appRequests;
			if (_requestMessagesCallback != null)
			{
				_requestMessagesCallback(appRequests);
				_requestMessagesCallback = null;
			}
		}
	}
	
	#region Delete Requests
	public void DeleteAppRequest(string requestID)
	{
		FB.API(requestID, Facebook.HttpMethod.DELETE, OnRequestDeleted);
	}
	
	private void OnRequestDeleted(FBResult result)
	{
	}
	#endregion
	
	#region Facebook Native Callbacks
	public void FBRequestFailed(string parameters)
	{
		MetricsManager.SendEADPCustomEvents(
			"2647", 
			appRequestTelemetryLocation, 
			parameters, 
			"failed", 
			string.Empty + appRequestType, 
			string.Empty, 
			string.Empty, 
			false);
		MetricsManager.telemetry_rloc = appRequestTelemetryLocation;
		MetricsManager.telemetry_revt = "SEND";
		MetricsManager.telemetry_rsvt = string.Empty;
		MetricsManager.telemetry_rslt = "FAIL";
		MetricsManager.telemetry_rtyp = appRequestType.ToString();
		MetricsManager.telemetry_rqid = string.Empty;
		MetricsManager.telemetry_rqrid = string.Empty;
		MetricsManager.SendCopernicusSocialData();
	}
	
	public void FBRequestSucceeded(string parameters)
	{
		PersistedDataManager.instance.RecordUserHasSentFBRequest();
		string[] split = parameters.Split(';');
		if (split.Length >= 2)
		{
			string[] recipients = split[1].Split(',');
			for (int i = 0; i < recipients.Length; i++)
			{
				if (string.IsNullOrEmpty(recipients[i]))
				{
					continue;
				}

				MetricsManager.SendEADPCustomEvents(
					"2647",
					appRequestTelemetryLocation,
					"send", 
					"complete", 
					string.Empty + appRequestType, 
					split[0], 
					recipients[i], 
					false);
				MetricsManager.telemetry_rloc = appRequestTelemetryLocation;
				MetricsManager.telemetry_revt = "SEND";
				MetricsManager.telemetry_rsvt = string.Empty;
				MetricsManager.telemetry_rslt = "COMPLETE";
				MetricsManager.telemetry_rtyp = string.Empty + appRequestType.ToString();
				MetricsManager.telemetry_rqid = split[0];
				MetricsManager.telemetry_rqrid = recipients[i];
				MetricsManager.SendCopernicusSocialData();
			}
		}
	}
	
	public void AndroidNativeAppRequestCallback(string message)
	{
		PDebug.Log ("Facebook > " + message);
		if (message.StartsWith("request_cancelled") || message.StartsWith("network_error"))
		{
			MetricsManager.SendEADPCustomEvents(
				"2647", 
				appRequestTelemetryLocation,
				"failed", 
				"failed", 
				string.Empty + appRequestType, 
				string.Empty, 
				string.Empty, 
				false);
			MetricsManager.telemetry_rloc = appRequestTelemetryLocation;
			MetricsManager.telemetry_revt = "FAILED";
			MetricsManager.telemetry_rsvt = string.Empty;
			MetricsManager.telemetry_rslt = "FAILED";
			MetricsManager.telemetry_rtyp = string.Empty + appRequestType;
			MetricsManager.telemetry_rqid = string.Empty;
			MetricsManager.telemetry_rqrid = string.Empty;
			MetricsManager.SendCopernicusSocialData();
		}
		else if ((message.StartsWith("sent")))
		{
			PersistedDataManager.instance.RecordUserHasSentFBRequest();
			string parameters = message.Substring(5);
			string[] split = parameters.Split(';');
			if (split.Length >= 2)
			{
				string[] recipients = split[1].Split(',');
				for (int i = 0; i < recipients.Length; i++)
				{
					if (string.IsNullOrEmpty(recipients[i]))
					{
						continue;
					}
					MetricsManager.SendEADPCustomEvents(
						"2647", 
						appRequestTelemetryLocation, 
						"send", 
						"complete", 
						string.Empty + appRequestType,
						split[0], 
						recipients[i], 
						false);
					MetricsManager.telemetry_rloc = appRequestTelemetryLocation;
					MetricsManager.telemetry_revt = "SEND";
					MetricsManager.telemetry_rsvt = string.Empty;
					MetricsManager.telemetry_rslt = "COMPLETE";
					MetricsManager.telemetry_rtyp = string.Empty + appRequestType; 
					MetricsManager.telemetry_rqid = split[0];
					MetricsManager.telemetry_rqrid = recipients[i];
					MetricsManager.SendCopernicusSocialData();
				}
			}
		}
	}
	#endregion
	
	#region Load Picture
	public void LoadFriendPicture(string facebookID, FriendPictureLoadedCallback callback)
	{
		string pictureUrl;
		bool isSilhouette;
		GetFBFriendData(facebookID, "picture", out pictureUrl, out isSilhouette);
		StartCoroutine(LoadPictureEnumerator(pictureUrl, facebookID, callback));
	}

	public void LoadSelfPicture(FriendPictureLoadedCallback callback)
	{
		if (fbUserId != null)
		{
			object pictureUrlData = GetFBUserProfileInfo("picture");
			if(pictureUrlData != null)
			{
				object data;
				((Dictionary<string, object>)pictureUrlData).TryGetValue("data", out data);
				if(data != null)
				{
					object url;
					((Dictionary<string, object>)data).TryGetValue("url", out url);
					StartCoroutine(LoadPictureEnumerator((string)url, fbUserId, callback));
				}
			}
		}
	}
	
	private IEnumerator LoadPictureEnumerator(string url, string fbid, FriendPictureLoadedCallback callback)
	{
		WWW www = new WWW(url);
		yield return www;
		
		if(String.IsNullOrEmpty(www.error))
		{
			callback(fbid, www.texture);
		}
		else
		{
			PDebug.LogWarning("Error downloading " + url + ": " + www.error);
		}
	}
	#endregion
}
