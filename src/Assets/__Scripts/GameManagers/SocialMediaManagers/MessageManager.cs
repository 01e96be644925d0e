/*
 * Receives the player's incoming social requests from the Facebook manager, sorts and trims them,
 * and runs the dialogs that let the player accept them or send requests to friends. A polling
 * coroutine and the login, resume and deep-link callbacks all deliver lists to
 * SetIncomingMessages. That method prunes the list, raises OnMessageCountUpdated and may start the
 * return flow: the message center first, then the help-a-friend selector once it closes. Bulk
 * accepting applies grants at once and queues reply requests in _bulkMessageBatches, which are
 * sent one at a time. A/B variables set the friend count, where the friend list comes from and
 * which selector is shown.
 */
using System.Collections.Generic;
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// One outgoing app request of a single type sent to every recipient at once. The messages in
/// messagesToClear are recorded and deleted only after that request reports success.
/// </summary>
public class BulkMessageBatch
{
    public MessageData.RequestType type;
    public string[] recipients;
    public List<MessageData> messagesToClear;

    public BulkMessageBatch(MessageData.RequestType type,
                            string[] recipients,
                            List<MessageData> messagesToClear = null)
    {
        this.type = type;
        this.recipients = recipients;
        this.messagesToClear = messagesToClear;
    }
}

/// <summary>
/// The static instance is set in each Awake, so a later copy of this component replaces the earlier
/// one as the shared instance.
/// </summary>
public class MessageManager : MonoBehaviour, ABTestable
{
    private const string ABTestVariableUseIMFSAbsolute = "use_imfs";
    private const string ABTestVariableUseTargetedFriendListAbsolute = "use_targeted_friends_list";
    private const string ABTestVariableMaxMFSFriendsAbsolute = "max_mfs_friends_absolute";

    /// <summary>
    /// Messages from this sender ID are handled only locally. They are never deleted on the server
    /// and never answered with a reply batch.
    /// </summary>
    public static string FakeFriendID = "FAKE_FRIEND";
    public event Action OnMessageCountUpdated;

    public GameObject msgCenterDialogPrefab;
    public GameObject selectorDialogPrefab;
    public GameObject selectorWithSearchDialogPrefab;
    /// <summary>
    /// The default count sizes the help-a-friend list. The max count caps every selector list and
    /// stands in whenever a limit of 0 is passed. hoursBetweenSessions is the minimum gap between
    /// automatic return flows.
    /// </summary>
    public int friendSelectorDefaultCount = 5;
    public int friendSelectorMaxCount = 25;
    public int hoursBetweenSessions = 24;

    /// <summary>
    /// Filled with the request type's enum name, so GrantLife gives the key MessageTitleGrantLife.
    /// </summary>
    private const string localizationFormatTitle = "MessageTitle{0}";
    private const string localizationFormatDesc = "MessageDescription{0}";

    //Private variables
    List<MessageData> _incomingMessages;
    /// <summary>
    /// _returnFlowInProgress chains the message center into help-a-friend when the center closes.
    /// The two _show flags ask the next SetIncomingMessages call to start that flow.
    /// </summary>
    bool _returnFlowInProgress;
    bool _showReturnFlow;
    bool _showFBRequestFlow;
    /// <summary>
    /// -1 means no A/B override; any other value replaces the selector's requested friend count.
    /// </summary>
    int _overrideDefaultFriendCount = -1;
    FriendSelectorDialog _friendSelectorDialog;
    MessageCenterDialog _messageCenterDialog;
    /// <summary>
    /// Reply batches waiting to be sent. Index 0 is the batch in flight, and it is removed only
    /// after its result succeeds.
    /// </summary>
    List<BulkMessageBatch> _bulkMessageBatches;

    // A/B Test Variables
    bool _useIMFS;
    bool _useTargetedFriendList;
    bool _initialized;

    /// <summary>
    /// One dictionary reused by every description lookup and cleared before each use.
    /// </summary>
    Dictionary<string, string> _textReplacements;

    // A/B currency-based restrictions
    readonly string[] currencyWhitelist = new string[] { "AUD", "HKD", "SGD", "NZD", "PHP" };
    readonly string[] localeWhitelist = new string[] { "zh_HK", "tl_PH" };
    /// <summary>
    /// Built in Awake from the arrays above so each friend's currency or locale is a single set
    /// lookup.
    /// </summary>
    HashSet<string> _whitelistedCurrencyHash;
    HashSet<string> _whitelistedLocaleHash;

    // Message Limits
    MessageLimitManager _msgLimitManager;

    //Static variables
    static MessageManager _instance;

    public static MessageManager instance
    {
        get
        {
            return _instance;
        }
    }
    
    //Lifecycle Methods
    void Awake()
    {
        _instance = this;

        // These must exist before any callback below can fire and touch them.
        _textReplacements = new Dictionary<string, string>();
        _bulkMessageBatches = new List<BulkMessageBatch>();

        _whitelistedCurrencyHash = new HashSet<string>();
        int numCurrencies = currencyWhitelist.Length;
        for (int i = 0;i < numCurrencies;++i)
            _whitelistedCurrencyHash.Add(currencyWhitelist[i]);

        _whitelistedLocaleHash = new HashSet<string>();
        int numLocales = localeWhitelist.Length;
        for (int i = 0; i < numLocales; ++i)
            _whitelistedLocaleHash.Add(localeWhitelist[i]);

        //AB Testing
        SharedManagers.abTestManager.RegisterTestable(this);

        //Facebook Callbacks
        SharedManagers.facebookManager.OnLoginChanged += OnFBLoginChanged;
        SharedManagers.facebookManager.OnFacebookInit += CheckForReturnFlow;
        SharedManagers.facebookManager.OnDeepLinkContainsRequests += OnDeepLinkRequests;

        // Initialization may already have finished before the subscription above, so the
        // return-flow check also runs here.
        if (SharedManagers.facebookManager.IsFBInitialized())
            CheckForReturnFlow();

        _msgLimitManager = GetComponent<MessageLimitManager>();

        // Gates OnApplicationPause until setup is complete.
        _initialized = true;
    }

    void Start()
    {
        // Polling continues for the lifetime of this component; the loop never exits.
        StartCoroutine(RequestMessagesCoroutine());
    }

    // Polls for incoming messages maintaining the anti-spam settings.
    IEnumerator RequestMessagesCoroutine()
    {
        var facebookManager = FacebookManager.GetInstance();
        while (true)
        {
            // The wait is the remaining poll time clamped at zero plus one second. For example, 30
            // s left waits 31 s, and -5 s waits 1 s. While logged out the loop keeps sleeping and
            // rechecks.
            var timeLeft = facebookManager.GetSecondsToNextMessagesPollTime();
            if (facebookManager.IsFBLoggedIn() && timeLeft <= 0)
            {
                facebookManager.RequestMessages(SetIncomingMessages, false);
                // Re-read after requesting so the next sleep uses the newly scheduled poll time.
                timeLeft = facebookManager.GetSecondsToNextMessagesPollTime();
            }
            yield return new WaitForSeconds(Math.Max(0, timeLeft) + 1);
        }
    }
    
    void OnDestroy()
    {
        // Drops the pending poll callback and unsubscribes the same handlers added in Awake, so no
        // callback reaches a destroyed component.
        SharedManagers.facebookManager.CancelRequestMessagesCallback();

        SharedManagers.facebookManager.OnFacebookInit -= CheckForReturnFlow;
        SharedManagers.facebookManager.OnLoginChanged -= OnFBLoginChanged;
        SharedManagers.facebookManager.OnDeepLinkContainsRequests -= OnDeepLinkRequests;
    }

    void OnApplicationPause(bool paused)
    {
        // Runs only on resume, after Awake, and only in the metamap scene. Messages are fetched at
        // once only when the return flow is due.
        if (!paused && _initialized && Application.loadedLevelName == "metamap")
        {
            CheckForReturnFlow();

            if (_showReturnFlow)
            {
                SharedManagers.facebookManager.RequestMessages(SetIncomingMessages, false);
            }
        }
    }

    void OnDeepLinkRequests()
    {
        PDebug.Log("Deep Link: OnDeepLinkRequests()");
        if (Application.loadedLevelName == "metamap")
        {
            FacebookManager fbMgr = SharedManagers.facebookManager;
            // The flag is set even when logged out, so the request flow still shows after the next
            // message list arrives through the login callback.
            _showFBRequestFlow = true;
            if (fbMgr.IsFBLoggedIn())
            {
                PDebug.Log("Deep Link: Facebook is logged in");
                fbMgr.RequestMessages(SetIncomingMessages, true);
            }
        }
    }

    void CheckForReturnFlow()
    {
        if (SharedManagers.facebookManager.IsFBLoggedIn())
        {
            DateTime lastShowTime = DateTime.MinValue;
            // If no time was stored or it fails to parse, the flow is shown. For example, with a
            // last show at 10:00 and 24 hours between sessions, it is due again only after 10:00
            // the next day. While logged out, the previous flag value is kept.
            bool parsedTime = DateTime.TryParse(PersistedDataManager.instance.GetLastReturnFlowTime(), out lastShowTime);

            _showReturnFlow = !parsedTime || lastShowTime.AddHours(hoursBetweenSessions) < DateTime.Now;
        }
    }

    void OnFBLoginChanged(bool isLoggedIn)
    {
        if (isLoggedIn)
        {
            var fbMgr = SharedManagers.facebookManager;
            // The deep-link state decides the request flow flag and is also passed to
            // RequestMessages.
            _showFBRequestFlow = fbMgr.IsDeeplinkFromRequest();
            PDebug.Log("Have deep link");
            fbMgr.RequestMessages(SetIncomingMessages, _showFBRequestFlow);
        }
        else
        {
            // On logout the cached list is emptied rather than set to null, so holders of the list
            // see it empty.
            if (_incomingMessages != null)
                _incomingMessages.Clear();
        }
    }

    void SetIncomingMessages(List<MessageData> messages)
    {
        _incomingMessages = messages;
        // Trimming happens before the count event so listeners see the pruned count.
        RemoveOldAndExtraMessages();

        if(OnMessageCountUpdated != null)
            OnMessageCountUpdated();

        if (_showReturnFlow || _showFBRequestFlow)
        {
            // The flags are cleared only after ShowReturnUserFlow, because it reads
            // _showFBRequestFlow to decide whether help-a-friend follows the message center.
            ShowReturnUserFlow();
            _showReturnFlow = false;
            _showFBRequestFlow = false;
        }
    }

    public bool WillShowReturnUserFlow()
    {
        return _showReturnFlow;
    }

    public void ShowReturnUserFlow()
    {
        // The time is stored before either dialog opens, so CheckForReturnFlow will wait another
        // hoursBetweenSessions.
        PersistedDataManager.instance.SetLastReturnFlowTime(DateTime.Now.ToString());

        if (_incomingMessages.Count > 0)
        {
            // A deep-link request flow opens only the message center. Otherwise
            // OnMessageCenterClose continues into help-a-friend.
            _returnFlowInProgress = _showFBRequestFlow ? false : true;
            ShowMessageCenter("AUTO_STARTUP");
        }
        else
        {
            ShowHelpAFriend();
        }
    }
    
    void RemoveOldAndExtraMessages()
    {
        // Sorting oldest first gives the hard filter a time-ordered list.
        _incomingMessages.Sort(MessageComparison);
        var killedByFilter = _msgLimitManager.ApplyHardMessageFilter(_incomingMessages);
        int numKilled = killedByFilter.Count;
        for (int i = 0; i < numKilled; ++i)
        {
            if (killedByFilter[i] != null)
                HandleDeleteMessage(killedByFilter[i], false);
        }
    }

    int MessageComparison(MessageData a, MessageData b)
    {
        // Ascending by sentTime, so the oldest message comes first.
        return a.sentTime.CompareTo(b.sentTime);
    }

    public List<MessageData> GetIncomingMessages()
    {
        return _incomingMessages;
    }

    public int GetIncomingMessageCount()
    {
        return (_incomingMessages == null) ? 0 : _incomingMessages.Count;
    }

    public string GetMessageCountForDisplay()
    {
        int numMessages = GetIncomingMessageCount();

        // Caps the badge text. For example, with maxMessagesShown 20, a count of 20 or 35 shows
        // "20+" and 19 shows "19".
        if (numMessages >= _msgLimitManager.maxMessagesShown)
            return _msgLimitManager.maxMessagesShown + "+";
        
        return numMessages.ToString();
    }

    public List<MessageData> GetFilteredMessages()
    {
        // The soft filter decides what the message center lists; the cached list is left as the
        // hard filter left it.
        var validMessages = _msgLimitManager.ApplySoftMessageFilter(_incomingMessages);
        validMessages.Sort(CustomMessageSort);
        return validMessages;
    }

    int CustomMessageSort(MessageData a, MessageData b)
    {
        int typeDelta = GetMessageTypePriority(a.requestType) - GetMessageTypePriority(b.requestType);
        // The delta is negated so higher priority sorts first. For example, with a GrantCrew (2)
        // and b RequestLife (1), the delta is 1, the method returns -1, and a comes first.
        if (typeDelta != 0)
            return -typeDelta;

        // Default to earliest message first unless grant
        if (IsMessageGrant(a.requestType))
            return b.sentTime.CompareTo(a.sentTime);
        // Within the same type, grants, including ReturnLife, are newest first, and all other
        // types are oldest first.
        return a.sentTime.CompareTo(b.sentTime);
    }

    int GetMessageTypePriority(MessageData.RequestType type)
    {
        if (type == MessageData.RequestType.GrantCrew)
            return 2;   // Crew grant first.
        else if (type == MessageData.RequestType.GrantLife)
            return 0;   // Life grant last.

        return 1;       // All else in the middle
    }

    public void ShowHelpAFriend()
    {
        // Help-a-friend sends life grants through the selector without search, sized by
        // friendSelectorDefaultCount.
        ShowFriendSelector(MessageData.RequestType.GrantLife, "HelpAFriendDialogTitle", "2647", "HELP_FRIENDS", false, friendSelectorDefaultCount);
    }

    public List<string> GetNaiveFriendIDList(int numFriends = 0)
    {
        string[] appFriendsList = FacebookManager.GetInstance().GetFBAppFriendsIds() ?? new string[0];
        // The ?? above already substitutes empty arrays, so these counts are at least 0.
        int numAppFriends = (appFriendsList == null) ? 0 : appFriendsList.Length;
        string[] nonAppFriendsList = FacebookManager.GetInstance().GetFBNonAppFriendsIds() ?? new string[0];
        int numNonAppFriends = (nonAppFriendsList == null) ? 0 : nonAppFriendsList.Length;
        int numTotalFriends = (numAppFriends + numNonAppFriends);
        if (numTotalFriends == 0)
        {
            return new List<string>(0);
        }

        if (numFriends == 0)
        {
            // A count of 0 means use friendSelectorMaxCount, and the count is then limited to the
            // friends available.
            numFriends = friendSelectorMaxCount;
        }
        numFriends = Math.Min(numFriends, numTotalFriends);

        List<string> ids = new List<string>(numFriends);

        if (appFriendsList.Length + nonAppFriendsList.Length > 0)
        {
            // Both arrays are shuffled in place so each call picks a different random subset.
            ShuffleIDs(appFriendsList);
            ShuffleIDs(nonAppFriendsList);
            int index = 0;
            // App friends fill the list first, up to numFriends.
            for (index = 0; index < numFriends; index++)
            {
                if (index >= numAppFriends)
                    break;
                ids.Add(appFriendsList[index]);
            }
            // Remaining slots take only non-app friends whose currency or locale is whitelisted,
            // so the result can be short. For example, asking for 5 with 3 app friends and 10
            // non-app friends, of whom 1 qualifies, returns 4 IDs.
            for (index = 0; ids.Count < numFriends && index < numNonAppFriends; index++)
            {

                if (IsFriendInWhitelistedCountry(nonAppFriendsList[index]))
                {
                    ids.Add(nonAppFriendsList[index]);
                }

            }
        }
        return ids;
    }

    public void ShowFriendSelector(MessageData.RequestType requestType,
                                    string titleLocalizationID,
                                    string telemetryGroup,
                                    string telemetryLocation,
                                    bool useSearch = true, int friendCountLimit = 0)
    {
        var abMgr = SharedManagers.abTestManager;
        // Unregisters and re-registers on every call. The coroutine then reads _useIMFS,
        // _useTargetedFriendList and _overrideDefaultFriendCount, which ApplyABTestVariables sets.
        abMgr.UnregisterTestable(this);
        abMgr.RegisterTestable(this);

        StartCoroutine(ShowFriendSelectorCoroutine(requestType, titleLocalizationID, telemetryGroup, telemetryLocation, useSearch, friendCountLimit));
    }

    IEnumerator ShowFriendSelectorCoroutine(MessageData.RequestType requestType,
                                    string titleLocalizationID,
                                    string telemetryGroup,
                                    string telemetryLocation,
                                    bool useSearch = true, int friendCountLimit = 0)
    {
        // First, wait for things to be ready.
        var mfs = SharedManagers.iMFSManager;
        var facebookManager = SharedManagers.facebookManager;
        while (mfs.IsRequestingDataFromServer() || !facebookManager.IsFBUserFriendsDataAvailable())
        {
            // Checks once per frame until the friend-sorting data has finished loading and the
            // friends data is available.
            yield return null;
        }

        if (_overrideDefaultFriendCount != -1)
            friendCountLimit = _overrideDefaultFriendCount;

        // The A/B override takes precedence, then 0 becomes the maximum and anything else is
        // capped. For example, an override of 40 with a max of 25 gives 25.
        if (friendCountLimit == 0)
        {
            friendCountLimit = friendSelectorMaxCount;
        }
        else
        {
            friendCountLimit = Math.Min(friendCountLimit, friendSelectorMaxCount);
        }

        bool usingiMFS = true;
        List<string> friendIDs = mfs.GetSortedFriendIDs(friendCountLimit);

        // The naive list is used when the sorted list is empty or targeted lists are off in the
        // test.
        if (friendIDs == null || friendIDs.Count <= 0 || !_useTargetedFriendList)
        {
            // Naive friend list fallback.
            friendIDs = GetNaiveFriendIDList(friendCountLimit);

            usingiMFS = false;
        }

        PDebug.Log("--- Showing friend selector - iMFS active: " + usingiMFS);

        // With the selector variant off, the Facebook request dialog opens directly with these
        // friends and no selector dialog is spawned.
        if (!_useIMFS)
        {
            facebookManager.ShowRequestDialogWithSpecificFriends(requestType, friendIDs.ToArray(), titleLocalizationID, telemetryLocation);
        }
        else
        {
            GameObject dialogObject = DialogManager.SpawnDialog(useSearch ? selectorWithSearchDialogPrefab : selectorDialogPrefab, true);
            _friendSelectorDialog = dialogObject.GetComponent<FriendSelectorDialog>();
            // The selection comes back through OnMessageRecipientsSelected, which reads this same
            // dialog field.
            _friendSelectorDialog.OnFriendsSelected += OnMessageRecipientsSelected;
            _friendSelectorDialog.telemetryGroup = telemetryGroup;
            _friendSelectorDialog.telemetryLocation = telemetryLocation;
            _friendSelectorDialog.ShowFriends(friendIDs, requestType, titleLocalizationID, useSearch);
        }
    }

    private bool IsFriendInWhitelistedCountry(string friendID)
    {
        var facebookManager = FacebookManager.GetInstance();
        string currency = facebookManager.GetFBFriendCurrency(friendID);
        string locale = facebookManager.GetFBFriendLocale(friendID);

        // Either a whitelisted currency or a whitelisted locale qualifies the friend.
        return _whitelistedCurrencyHash.Contains(currency) || _whitelistedLocaleHash.Contains(locale);
    }

    private void ShuffleIDs(string[] ids)
    {
        // A Fisher–Yates shuffle. Range with integer bounds excludes the upper value, so j falls
        // in 0..i.
        for (int i = ids.Length - 1; i > 0; --i)
        {
            int j = UnityEngine.Random.Range(0, i + 1);
            string temp = ids[i];
            ids[i] = ids[j];
            ids[j] = temp;
        }
    }

    void OnMessageRecipientsSelected(List<string> friendIDs)
    {
        _friendSelectorDialog.ShowSendingState();
        string[] recipients = friendIDs.ToArray();
        // Sends with the type and telemetry location stored on the dialog; the result arrives in
        // OnFBRequestResult.
        FacebookManager.GetInstance().SendAppRequest(_friendSelectorDialog.requestType, _friendSelectorDialog.telemetryLocation, recipients, OnFBRequestResult);
    }

    void OnFBRequestResult(string rawJSON, Dictionary<string, object> parsedJSON)
    {
        // Starts as the error key, so a null response or an unrecognized error shows the error
        // state.
        string loc = "HelpAFriendError";
        bool userCanceled = false;
        if (parsedJSON != null)
        {
            // Success needs both the recipients and the request ID in the response.
            if (parsedJSON.ContainsKey("to") && parsedJSON.ContainsKey("request"))
            {
                loc = "HelpAFriendSuccess";
            }
            else if (parsedJSON.ContainsKey("cancelled"))
            {
                userCanceled = true;
            }
            else if (parsedJSON.ContainsKey("error_code"))
            {
                string errorCode = (string)parsedJSON["error_code"];
                string errorMessage = string.Empty;
                if (parsedJSON.ContainsKey("error_message"))
                    errorMessage = (string)parsedJSON["error_message"];

                // Facebook Error Codes from: https://developers.facebook.com/docs/games/requests#errors
                switch (errorCode)
                {
                    // This code is treated as a user cancel, not a failure.
                    case "4201":
                        userCanceled = true;
                        break;
                    default:
                        PDebug.LogError("Help-A-Friend app request returned an error code: " + errorCode + " " + errorMessage);
                        break;
                }
            }
            else
            {
                PDebug.LogError("Help-A-Friend app request returned an invalid response: " + (rawJSON != null ? rawJSON : "null"));
            }
        }

        if (userCanceled)
        {
            // A cancel closes the selector without a result screen; every other outcome shows
            // success or error in it.
            Destroy(_friendSelectorDialog.gameObject);
        }
        else
        {
            _friendSelectorDialog.ShowResultState(loc);
        }
        // Cleared so a later selection cannot reuse this finished dialog.
        _friendSelectorDialog = null;
    }

    public void ShowMessageCenter(string location)
    {
        // Any open message center is destroyed first, so at most one exists.
        if (messageDialogObject != null)
            Destroy(messageDialogObject);
        messageDialogObject = DialogManager.SpawnDialog(msgCenterDialogPrefab, true);
        _messageCenterDialog = messageDialogObject.GetComponent<MessageCenterDialog>();
        _messageCenterDialog.telemetryLocation = location;
        // Closing the dialog runs OnMessageCenterClose, which may continue the return flow.
        _messageCenterDialog.OnDialogClose += OnMessageCenterClose;
        MetricsManager.SendPELBERIXCustomEvents(
            "2648", location, string.Empty, string.Empty,
            string.Empty, string.Empty, string.Empty, false
        );
    }

    GameObject messageDialogObject;
    void OnMessageCenterClose()
    {
        _messageCenterDialog = null;

        if (_returnFlowInProgress)
        {
            // Cleared before opening help-a-friend so its close cannot chain again.
            _returnFlowInProgress = false;
            ShowHelpAFriend();
        }
    }

    public bool BulkAcceptMessages(List<MessageData> messages)
    {
        int numMessages = messages.Count;

        // Cannot accept a life on a specific request, as it isnt applicable.
        // Need to delete all of them since the accept all button would do it.

        List<MessageData> requestLifeMessages = new List<MessageData>();
        List<MessageData> requestCrewMessages = new List<MessageData>();

        for (int i = 0; i < numMessages; ++i)
        {
            MessageData data = messages[i];
            // Reads _messageCenterDialog, so this must run while the message center is open.
            MetricsManager.SendPELBERIXCustomEvents(
                "2648", _messageCenterDialog.telemetryLocation,
                "ACCEPT", data.requestType.ToString(),
                data.messageID, data.senderID, string.Empty, false
            );

            switch (data.requestType)
            {
                case MessageData.RequestType.RequestLife:
                    if (data.senderID != FakeFriendID)
                        requestLifeMessages.Add(data);
                    else
                        HandleDeleteMessage(data);
                    break;

                case MessageData.RequestType.GrantLife:
                    // Grants and returned lives take effect immediately and are deleted right
                    // away, without waiting on any network call.
                    LifeManager.instance.AddLives(1, float.NaN);
                    _msgLimitManager.RecordMessageAccepted(data);
                    HandleDeleteMessage(data);
                    break;

                case MessageData.RequestType.ReturnLife:
                    LifeManager.instance.AddLives(1, float.NaN);
                    _msgLimitManager.RecordMessageAccepted(data);
                    HandleDeleteMessage(data);
                    break;

                case MessageData.RequestType.RequestCrew:
                    if (data.senderID != FakeFriendID)
                        requestCrewMessages.Add(data);
                    else
                        HandleDeleteMessage(data);
                    break;

                case MessageData.RequestType.GrantCrew:
                    if (data.senderID != FakeFriendID)
                    {
                        // Only real senders count toward the crew gate; fake-friend grants are
                        // just recorded and deleted.
                        PersistedDataManager.instance.AddCrewGateFacebookID(data.senderID);
                        MetaMapManager.instance.UpdateCurrentCrewGate();
                    }
                    _msgLimitManager.RecordMessageAccepted(data);
                    HandleDeleteMessage(data);
                    break;
            }
        }

        // The batch order is life replies, then crew replies. Each reply type answers its request
        // type, so RequestLife becomes GrantLife.
        _bulkMessageBatches.Clear();
        if (requestLifeMessages.Count > 0)
            _bulkMessageBatches.Add(new BulkMessageBatch(MessageData.RequestType.GrantLife, GetSenderIDArray(requestLifeMessages), requestLifeMessages));
        if (requestCrewMessages.Count > 0)
            _bulkMessageBatches.Add(new BulkMessageBatch(MessageData.RequestType.GrantCrew, GetSenderIDArray(requestCrewMessages), requestCrewMessages));

        if (_bulkMessageBatches.Count > 0)
        {
            DoNextBulkMessageBatch();
            // True means replies are still in flight, and the final result state arrives later
            // from DoNextBulkMessageBatch. False means everything finished here and the limit data
            // is already saved.
            return true;
        }
        else
        {
            _msgLimitManager.SaveData();
            return false;
        }
    }

    public void HandleDeleteMessage(MessageData message, bool sendUpdateEvent = true)
    {
        MetricsManager.SendPELBERIXCustomEvents(
            "2648", _messageCenterDialog != null ? _messageCenterDialog.telemetryLocation : string.Empty,
            "DELETE", message.requestType.ToString(),
            message.messageID, message.senderID, string.Empty, false
        );
        // Fake-friend messages exist only locally, so there is no server request to delete.
        if (message.senderID != FakeFriendID)
            SharedManagers.facebookManager.DeleteAppRequest(message.messageID);

        // Removes the message from the cached list; passing false delays the count event to the
        // caller.
        _incomingMessages.Remove(message);
        if (sendUpdateEvent && OnMessageCountUpdated != null)
            OnMessageCountUpdated();
    }

    void DoNextBulkMessageBatch()
    {
        if (_bulkMessageBatches.Count > 0)
        {
            // The batch is sent but not removed; OnBulkMessageResult removes it only on success.
            BulkMessageBatch batch = _bulkMessageBatches[0];
            SharedManagers.facebookManager.SendAppRequest(batch.type, "MESSAGE_CENTER", batch.recipients, OnBulkMessageResult);
        }
        else
        {
            // The queue is empty, so every batch succeeded: the limits are saved once and success
            // is shown.
            _msgLimitManager.SaveData();
            _messageCenterDialog.ShowResultState("HelpAFriendSuccess");
        }
    }

    void OnBulkMessageResult(string rawJSON, Dictionary<string, object> parsedJSON)
    {
        bool success = false;
        if (parsedJSON != null)
        {
            if (parsedJSON.ContainsKey("to") && parsedJSON.ContainsKey("request"))
            {
                success = true;
            }
        }

        if (success)
        {
            BulkMessageBatch batch = _bulkMessageBatches[0];
            _bulkMessageBatches.RemoveAt(0);

            // Messages are recorded and deleted only after their reply has succeeded.
            int count = batch.messagesToClear.Count;
            for (int i = 0; i < count; ++i)
            {
                MessageData data = batch.messagesToClear[i];
                _msgLimitManager.RecordMessageAccepted(data);
                HandleDeleteMessage(data);
            }

            // Recurse.
            this.InvokeAsync(0.01f, DoNextBulkMessageBatch);
        }
        else
        {
            // One failure drops all remaining batches, so their messages stay in the inbox.
            _messageCenterDialog.ShowResultState("HelpAFriendError");
            _bulkMessageBatches.Clear();
        }
    }

    public string GetDescriptionForMessage(MessageData message)
    {
        // The key comes from the type name, such as MessageDescriptionRequestLife, and {FRIEND} in
        // the text is replaced by the sender's name.
        string loc = string.Format(localizationFormatDesc, message.requestType.ToString());
        _textReplacements.Clear();
        _textReplacements["{FRIEND}"] = message.senderName;
        return SharedManagers.localizationManager.GetLocalizedString(loc, _textReplacements);
    }

    public string GetIconSpriteNameForMessage(MessageData message)
    {
        string reward = string.Empty;
        switch (message.requestType)
        {
            // Both crew types use the crew gate icon; every other type uses the life icon.
            case MessageData.RequestType.RequestCrew:
            case MessageData.RequestType.GrantCrew:
                reward = "crewGateIcon";
                break;
            default:
                reward = "lifeIcon";
                break;
        }
        return reward;
    }

    public string GetTitleForMessage(MessageData message)
    {
        string loc = string.Format(localizationFormatTitle, message.requestType.ToString());
        return SharedManagers.localizationManager.GetLocalizedString(loc, null);
    }

    string[] GetSenderIDArray(List<MessageData> messages)
    {
        List<string> ids = new List<string>();
        int numMessages = messages.Count;
        for (int i = 0; i < numMessages; ++i)
        {
            ids.Add(messages[i].senderID);
        }

        return ids.ToArray();
    }

    public static bool IsMessageGrant(MessageData.RequestType requestType)
    {
        // ReturnLife counts as a grant, so it also sorts newest first.
        return requestType == MessageData.RequestType.GrantCrew ||
            requestType == MessageData.RequestType.GrantLife ||
            requestType == MessageData.RequestType.ReturnLife;
    }

    public static bool IsMessageRequest(MessageData.RequestType requestType)
    {
        return requestType == MessageData.RequestType.RequestCrew ||
            requestType == MessageData.RequestType.RequestLife;
    }

    // ABTestable
    public string GetABTestResourceID()
    {
        return "abtest_mfs";
    }

    public void ApplyABTestVariables(Dictionary<string, string> variables)
    {
        var keys = variables.Keys;
        // Keys are matched against the three variable names; any other key is ignored.
        foreach (string key in keys)
        {
            string value = variables[key];
            PDebug.Log("Applying test variable " + key + " with value of " + value);

            switch (key)
            {
                case ABTestVariableMaxMFSFriendsAbsolute:
                    ABTestManager.TryConvertValueAbsolute(value, ref _overrideDefaultFriendCount, -1);
                    break;
                case ABTestVariableUseIMFSAbsolute:
                    ABTestManager.TryConvertValueAbsolute(value, ref _useIMFS);
                    break;
                case ABTestVariableUseTargetedFriendListAbsolute:
                    ABTestManager.TryConvertValueAbsolute(value, ref _useTargetedFriendList);
                    break;
            }
        }
    }
}
