/*
 * Limits and persists how many in-game messages a player accepts from friends. MessageCountTracker
 * keeps per-type, per-friend accepted counts plus grant and request totals, and is saved to and
 * loaded from XML. MessageLimitManager builds caps, expirations and per-friend daily limits from
 * inspector lists, tunables and A/B test variables. It then filters incoming message lists twice:
 * a hard filter returns the messages to reject, and a soft filter returns those to show. The soft
 * filter checks a scratch copy of the persistent tracker, so trial acceptances never touch the
 * saved counts until RecordMessageAccepted is called.
 */
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// XmlSerializer writes only the public fields (the reset time and the entry list); the lookup
/// dictionary and totals must be rebuilt afterwards with SyncData.
/// </summary>
[XmlRoot("MessageCountTracker")]
public class MessageCountTracker
{
	[XmlAttribute]
	public string lastResetTimeString;

	[XmlArray("DataList"), XmlArrayItem("DataEntry")]
	public List<MessageCountDatum> serializableData;

	/// <summary>
	/// Each MessageCountDatum here is the same object held in serializableData, so incrementing a
	/// count through this lookup also updates what gets saved.
	/// </summary>
	private Dictionary<MessageData.RequestType, Dictionary<string, MessageCountDatum>> _messageCountByTypeAndFriend;

	private int _totalGrantsAccepted;

	private int _totalRequestsAccepted;

	/// <summary>
	/// Pre-creates one inner dictionary per type in MessageData.AllTypes; later lookups index by
	/// type directly and throw KeyNotFoundException for a type outside that set.
	/// </summary>
	public MessageCountTracker()
	{
		this.serializableData = new List<MessageCountDatum>();
		this.lastResetTimeString = DateTime.UtcNow.ToString();
		MessageData.RequestType[] allTypes = MessageData.AllTypes;
		int typeCount = allTypes.Length;
		this._messageCountByTypeAndFriend = new Dictionary<MessageData.RequestType, Dictionary<string, MessageCountDatum>>(typeCount);
		for (int i = 0; i < typeCount; i++)
		{
			this._messageCountByTypeAndFriend.Add(allTypes[i], new Dictionary<string, MessageCountDatum>());
		}
	}

	/// <summary>
	/// Builds new datum objects rather than sharing them, so increments on this tracker cannot
	/// change the counts in trackerToCopy.
	/// </summary>
	public void CopyData(MessageCountTracker trackerToCopy)
	{
		this.lastResetTimeString = trackerToCopy.lastResetTimeString;
		this.serializableData = trackerToCopy.serializableData.ConvertAll(d => new MessageCountDatum { requestTypeString = d.requestTypeString, friendID = d.friendID, value = d.value });
		this.SyncData();
	}

	/// <summary>
	/// Rebuilds the lookup and both totals from serializableData. Example: entries (GrantLife, A,
	/// 2) and (RequestLife, A, 1) give 2 grants, provided IsMessageGrant is true only for
	/// GrantLife, and 1 request.
	/// </summary>
	public void SyncData()
	{
		// Passing false keeps the list being read from; clearing it would leave nothing to
		// rebuild.
		this.Clear(false);
		try
		{
			int count = this.serializableData.Count;
			for (int i = 0; i < count; i++)
			{
				MessageCountDatum messageCountDatum = this.serializableData[i];
				// Enum.Parse throws on a name that is not a RequestType, and the Add below throws
				// on a second entry for the same type and friend; either one lands in the catch.
				MessageData.RequestType requestType = (MessageData.RequestType)Enum.Parse(typeof(MessageData.RequestType), messageCountDatum.requestTypeString);
				this._messageCountByTypeAndFriend[requestType].Add(messageCountDatum.friendID, messageCountDatum);
				if (MessageManager.IsMessageGrant(requestType))
				{
					this._totalGrantsAccepted += messageCountDatum.value;
				}
				else
				{
					this._totalRequestsAccepted += messageCountDatum.value;
				}
			}
		}
		catch
		{
			PDebug.LogError("Invalid data saved in MessageCountTrack.serializableData, clearing it out");
			// Discards everything, including partly added totals and the saved list, and restarts
			// the reset clock.
			this.Clear(true);
		}
	}

	public void Clear(bool includeSerializable = true)
	{
		MessageData.RequestType[] allTypes = MessageData.AllTypes;
		int typeCount = allTypes.Length;
		for (int i = 0; i < typeCount; i++)
		{
			this._messageCountByTypeAndFriend[allTypes[i]].Clear();
		}
		this._totalGrantsAccepted = 0;
		this._totalRequestsAccepted = 0;
		if (includeSerializable)
		{
			this.serializableData.Clear();
			this.lastResetTimeString = DateTime.UtcNow.ToString();
		}
	}

	/// <summary>
	/// Parses the stored time in the current culture, the same culture DateTime.ToString used to
	/// write it. With 24 hours, a reset stored at 10:00 UTC clears the counts once UtcNow passes
	/// 10:00 the next day. An unparsable string also clears them.
	/// </summary>
	public bool CheckForReset()
	{
		DateTime lastReset;
		bool parsed = DateTime.TryParse(lastResetTimeString,
			System.Globalization.CultureInfo.CurrentCulture,
			System.Globalization.DateTimeStyles.None,
			out lastReset);
		if (!parsed || lastReset.AddHours(MessageLimitManager.hoursBetweenMessageLimitResets) < DateTime.UtcNow)
		{
			this.Clear(true);
			return true;
		}
		return false;
	}

	/// <summary>
	/// A first message from a friend creates an entry and adds it to serializableData so it is
	/// persisted. Every message that is not a grant counts toward the request total.
	/// </summary>
	public void IncrementMessageCount(MessageData.RequestType type, string friendID)
	{
		Dictionary<string, MessageCountDatum> dictionary = this._messageCountByTypeAndFriend[type];
		if (dictionary.ContainsKey(friendID))
		{
			dictionary[friendID].value++;
		}
		else
		{
			MessageCountDatum messageCountDatum = new MessageCountDatum();
			messageCountDatum.requestTypeString = type.ToString();
			messageCountDatum.friendID = friendID;
			messageCountDatum.value = 1;
			dictionary.Add(friendID, messageCountDatum);
			this.serializableData.Add(messageCountDatum);
		}
		if (MessageManager.IsMessageGrant(type))
		{
			this._totalGrantsAccepted++;
		}
		else
		{
			this._totalRequestsAccepted++;
		}
	}

	/// <summary>
	/// Returns 0 for a friend with no entry of that type.
	/// </summary>
	public int GetAcceptedMessageCount(MessageData.RequestType type, string friendID)
	{
		Dictionary<string, MessageCountDatum> dictionary = this._messageCountByTypeAndFriend[type];
		if (dictionary.ContainsKey(friendID))
		{
			return dictionary[friendID].value;
		}
		return 0;
	}

	public int GetTotalGrantsAccepted()
	{
		return this._totalGrantsAccepted;
	}

	public int GetTotalRequestsAccepted()
	{
		return this._totalRequestsAccepted;
	}

	public void DumpCurrentData()
	{
		MessageData.RequestType[] allTypes = MessageData.AllTypes;
		int typeCount = allTypes.Length;
		for (int i = 0; i < typeCount; i++)
		{
			string typeName = allTypes[i].ToString();
			PDebug.Log("Starting type " + typeName);
			Dictionary<string, MessageCountDatum> countsByFriend = this._messageCountByTypeAndFriend[allTypes[i]];
			foreach (string friendID in countsByFriend.Keys)
			{
				PDebug.Log(string.Concat(new object[]
				{
					"Type ",
					typeName,
					" friendID ",
					friendID,
					" count ",
					countsByFriend[friendID].value
				}));
			}
		}
		PDebug.Log("Total grants: " + this._totalGrantsAccepted);
		PDebug.Log("Total requests: " + this._totalRequestsAccepted);
		PDebug.Log("Last reset time: " + this.lastResetTimeString);
	}
}

/// <summary>
/// Lets Unity show and edit these entries in the inspector lists of MessageLimitManager.
/// </summary>
[System.Serializable]
public class MessageTypeValueEntry
{
	public MessageData.RequestType type;

	public int value;
}

public class MessageLimitManager : MonoBehaviour , ABTestable
{
	/// <summary>
	/// Set by Awake; the last instance to wake becomes the one returned by instance.
	/// </summary>
	private static MessageLimitManager _instance;

	/// <summary>
	/// Only defaulted in Awake when still null, so another value can be assigned before any
	/// instance wakes.
	/// </summary>
	public static string PersistedDataFile;

	private const string DataKeyGrantsAccepted = "grantMessagesAccepted";

	private const string DataKeyRequestsAccepted = "requestMessagesAccepted";

	private const string DataKeyAcceptedTracker = "acceptedMessageTracker";

	private const string ABTestVariableCapRequestLife = "message_cap_request_life";

	private const string ABTestVariableCapGrantLife = "message_cap_grant_life";

	private const string ABTestVariableCapReturnLife = "message_cap_return_life";

	private const string ABTestVariableExpiryRequestLife = "message_expiry_request_life";

	private const string ABTestVariableExpiryGrantLife = "message_expiry_grant_life";

	private const string ABTestVariableExpiryReturnLife = "message_expiry_return_life";

	public int maxMessagesShown = 25;

	public List<MessageTypeValueEntry> messageCaps;

	public List<MessageTypeValueEntry> messageExpirations;

	/// <summary>
	/// Per-type daily limit on accepted messages from one sender; a missing entry or a value of 0
	/// or less means no limit.
	/// </summary>
	public List<MessageTypeValueEntry> messagesPerFriendDaily;

	private Dictionary<MessageData.RequestType, int> _messageCapsByType;

	private Dictionary<MessageData.RequestType, int> _messageExpirationsByType;

	private Dictionary<MessageData.RequestType, int> _messagesPerFriendDailyByType;

	/// <summary>
	/// Daily caps on total accepted grants and requests; 0 or less turns a cap off in
	/// CanAcceptMessage.
	/// </summary>
	public int totalGrantsAcceptedPerDayCap = 100;

	public int totalRequestsAcceptedPerDayCap;

	private MessageCountTracker _temporaryTracker;

	private MessageCountTracker _acceptedMessagesTracker;

	private MessageManager _msgManager;

	/// <summary>
	/// Set to true here and not changed elsewhere in this class.
	/// </summary>
	private bool _limitByNeed = true;

	public static int hoursBetweenMessageLimitResets = 24;

	public static MessageLimitManager instance
	{
		get
		{
			return MessageLimitManager._instance;
		}
	}

	/// <summary>
	/// Order matters: the limit dictionaries must exist before tunables overwrite them, and both
	/// trackers must exist before LoadData may replace the accepted one.
	/// </summary>
	private void Awake()
	{
		MessageLimitManager._instance = this;
		if (MessageLimitManager.PersistedDataFile == null)
		{
			MessageLimitManager.PersistedDataFile = Application.persistentDataPath + "/messageLimitData.xml";
		}
		this._messageCapsByType = this.BuildDictionaryFromList(this.messageCaps);
		this._messageExpirationsByType = this.BuildDictionaryFromList(this.messageExpirations);
		this._messagesPerFriendDailyByType = this.BuildDictionaryFromList(this.messagesPerFriendDaily);
		this._temporaryTracker = new MessageCountTracker();
		this._acceptedMessagesTracker = new MessageCountTracker();
		if (GameDataTunables.IsGameDataTunablesEnabled())
		{
			Dictionary<string, int> capsByName = new Dictionary<string, int>();
			Dictionary<string, int> expirationsByName = new Dictionary<string, int>();
			Dictionary<string, int> perFriendDailyByName = new Dictionary<string, int>();
			// The three name-keyed dictionaries and the three scalar settings are filled through
			// ref. Every name in capsByName must also be a key of the other two dictionaries, or
			// the indexers below throw.
			GameDataTunables.GetMessageSettings(ref capsByName, ref expirationsByName, ref perFriendDailyByName, ref this.maxMessagesShown, ref this.totalGrantsAcceptedPerDayCap, ref this.totalRequestsAcceptedPerDayCap);
			foreach (string typeName in capsByName.Keys)
			{
				// Names are matched ignoring case; an unknown name throws.
				MessageData.RequestType requestType = (MessageData.RequestType)Enum.Parse(typeof(MessageData.RequestType), typeName, true);
				this._messageCapsByType[requestType] = capsByName[typeName];
				this._messageExpirationsByType[requestType] = expirationsByName[typeName];
				this._messagesPerFriendDailyByType[requestType] = perFriendDailyByName[typeName];
			}
		}
		this.LoadData();
		this._msgManager = base.GetComponent<MessageManager>();
        SharedManagers.abTestManager.RegisterTestable(this);
	}

	/// <summary>
	/// Dictionary.Add throws if the list holds the same type twice.
	/// </summary>
	private Dictionary<MessageData.RequestType, int> BuildDictionaryFromList(List<MessageTypeValueEntry> list)
	{
		Dictionary<MessageData.RequestType, int> dictionary = new Dictionary<MessageData.RequestType, int>();
		int count = list.Count;
		for (int i = 0; i < count; i++)
		{
			dictionary.Add(list[i].type, list[i].value);
		}
		return dictionary;
	}

	public string GetABTestResourceID()
	{
		return null;
	}

	/// <summary>
	/// Each recognised key overwrites one cap or expiration for a life message type. Keys that
	/// match no case are skipped. intVal starts at 0 before each conversion call.
	/// </summary>
	public void ApplyABTestVariables(Dictionary<string, string> variables)
	{
		foreach (string key in variables.Keys)
		{
			string valueString = variables[key];
			int intVal = 0;
			switch (key)
			{
				case "message_cap_grant_life":
					{
						ABTestManager.TryConvertValueAbsolute(valueString, ref intVal, 0);
						this._messageCapsByType[MessageData.RequestType.GrantLife] = intVal;
						continue;
					}
				case "message_cap_return_life":
					{
						ABTestManager.TryConvertValueAbsolute(valueString, ref intVal, 0);
						this._messageCapsByType[MessageData.RequestType.ReturnLife] = intVal;
						continue;
					}
				case "message_cap_request_life":
					{
						ABTestManager.TryConvertValueAbsolute(valueString, ref intVal, 0);
						this._messageCapsByType[MessageData.RequestType.RequestLife] = intVal;
						continue;
					}
				case "message_expiry_grant_life":
					{
						ABTestManager.TryConvertValueAbsolute(valueString, ref intVal, 0);
						this._messageExpirationsByType[MessageData.RequestType.GrantLife] = intVal;
						continue;
					}
				case "message_expiry_return_life":
					{
						ABTestManager.TryConvertValueAbsolute(valueString, ref intVal, 0);
						this._messageExpirationsByType[MessageData.RequestType.ReturnLife] = intVal;
						continue;
					}
				case "message_expiry_request_life":
					{
						ABTestManager.TryConvertValueAbsolute(valueString, ref intVal, 0);
						this._messageExpirationsByType[MessageData.RequestType.RequestLife] = intVal;
						continue;
					}
			}
		}
	}

	/// <summary>
	/// Returns the messages to drop, not those to keep. A GrantCrew message is dropped when there
	/// is no crew gate name or the gate is completed. Any message is dropped when older than its
	/// expiration in days, or when its type already has cap kept messages earlier in the list.
	/// Example: cap 3 and five GrantLife messages keeps the first three and rejects the last two. A
	/// cap or expiration of 0 or less, or a missing one, disables that check.
	/// </summary>
	public List<MessageData> ApplyHardMessageFilter(List<MessageData> incomingMessages)
	{
		List<MessageData> rejected = new List<MessageData>();
		int count = incomingMessages.Count;
		Dictionary<MessageData.RequestType, int> keptCountByType = new Dictionary<MessageData.RequestType, int>();
		PersistedDataManager instance = PersistedDataManager.instance;
		bool crewGateDone = string.IsNullOrEmpty(instance.GetCrewGateName()) || instance.IsCrewGateCompleted();
		for (int i = 0; i < count; i++)
		{
			MessageData messageData = incomingMessages[i];
			int cap = 0;
			if (this._messageCapsByType.ContainsKey(messageData.requestType))
			{
				cap = this._messageCapsByType[messageData.requestType];
			}
			bool hasCap = cap > 0;
			int expirationDays = 0;
			if (this._messageExpirationsByType.ContainsKey(messageData.requestType))
			{
				expirationDays = this._messageExpirationsByType[messageData.requestType];
			}
			bool expires = expirationDays > 0;
			int keptCount = 0;
			bool seenType = keptCountByType.TryGetValue(messageData.requestType, out keptCount);
			// Seeds the count so the ++ below has a key; incrementing a missing key would throw.
			if (!seenType)
			{
				keptCountByType[messageData.requestType] = 0;
			}
			// Expiry compares against local time (DateTime.Now).
			if ((messageData.requestType == MessageData.RequestType.GrantCrew && crewGateDone) || (expires && messageData.sentTime.AddDays(expirationDays) < DateTime.Now) || (hasCap && keptCount >= cap))
			{
				rejected.Add(messageData);
			}
			else
			{
				keptCountByType[messageData.requestType]++;
			}
		}
		return rejected;
	}

	/// <summary>
	/// Returns the messages to show, at most maxMessagesShown of them. The caller's list is sorted
	/// in place, grants first. List.Sort is not stable, so order within grants or non-grants is not
	/// kept.
	/// </summary>
	public List<MessageData> ApplySoftMessageFilter(List<MessageData> allMessages)
	{
		this.CheckForReset();
		// Accepts in this pass are counted on the scratch copy, so later messages see earlier ones
		// against the daily limits while the persistent counts stay unchanged.
		this._temporaryTracker.CopyData(this._acceptedMessagesTracker);
		List<MessageData> accepted = new List<MessageData>();
		allMessages.Sort(new Comparison<MessageData>(this.MessagePrioritizeGrantSort));
		// Example: 5 maximum lives and 3 held gives 2, so at most two life messages that pass the
		// limits are accepted.
		int livesToFill = LifeManager.CalculateMaxLives() - LifeManager.instance.GetLifeCount();
		int crewToFill = 0;
		MetaMapCrewGate crewGateForLevel = MetaMapManager.instance.GetCrewGateForLevel(PersistedDataManager.instance.GetCrewGateName());
		if (crewGateForLevel != null)
		{
			crewToFill = crewGateForLevel.GetEmptyFriendSlotCount();
		}
		PDebug.Log("MessageLimitManager - need-based filters: lives to fill " + livesToFill + ", crew to fill " + crewToFill);
		int shownCount = 0;
		int count = allMessages.Count;
		for (int i = 0; i < count; i++)
		{
			MessageData messageData = allMessages[i];
			bool accept = false;
			if (this.CanAcceptMessage(messageData, this._temporaryTracker))
			{
				if (this._limitByNeed)
				{
					switch (messageData.requestType)
					{
					case MessageData.RequestType.GrantLife:
					case MessageData.RequestType.ReturnLife:
						// Life grants and returns are only taken while lives are missing; extra
						// ones are passed over, not counted.
						if (livesToFill > 0)
						{
							accept = true;
							livesToFill--;
						}
						break;
					case MessageData.RequestType.GrantCrew:
						if (crewToFill > 0)
						{
							accept = true;
							crewToFill--;
						}
						break;
					// All other types, including life requests, are limited only by
					// CanAcceptMessage.
					default:
						accept = true;
						break;
					}
				}
				else
				{
					accept = true;
				}
			}
			if (accept)
			{
				accepted.Add(messageData);
				this._temporaryTracker.IncrementMessageCount(messageData.requestType, messageData.senderID);
				shownCount++;
				// Checked only after an accept, so a maxMessagesShown of 0 or less still lets the
				// first accepted message through.
				if (shownCount >= this.maxMessagesShown)
				{
					break;
				}
			}
		}
		PDebug.Log("MessageLimitManager - " + accepted.Count + " messages passed the soft filter");
		return accepted;
	}

	/// <summary>
	/// Ranks grants before non-grants and treats all other pairs as equal.
	/// </summary>
	private int MessagePrioritizeGrantSort(MessageData a, MessageData b)
	{
		bool aIsGrant = MessageManager.IsMessageGrant(a.requestType);
		bool bIsGrant = MessageManager.IsMessageGrant(b.requestType);
		int result;
		if (aIsGrant && !bIsGrant)
		{
			result = -1;
		}
		else if (bIsGrant && !aIsGrant)
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		return result;
	}

	/// <summary>
	/// Checks the tracker passed in, in turn against the grant total cap, the request total cap and
	/// the per-friend daily limit for the type. Example: with a grant cap of 100 and a tracker
	/// total of 100, any grant is refused. Request totals in the tracker count every non-grant,
	/// while this check applies only where IsMessageRequest is true.
	/// </summary>
	public bool CanAcceptMessage(MessageData message, MessageCountTracker tracker)
	{
		if (this.totalGrantsAcceptedPerDayCap > 0 && MessageManager.IsMessageGrant(message.requestType))
		{
			int totalGrantsAccepted = tracker.GetTotalGrantsAccepted();
			if (totalGrantsAccepted >= this.totalGrantsAcceptedPerDayCap)
			{
				return false;
			}
		}
		if (this.totalRequestsAcceptedPerDayCap > 0 && MessageManager.IsMessageRequest(message.requestType))
		{
			int totalRequestsAccepted = tracker.GetTotalRequestsAccepted();
			if (totalRequestsAccepted >= this.totalRequestsAcceptedPerDayCap)
			{
				return false;
			}
		}
		if (this._messagesPerFriendDailyByType.ContainsKey(message.requestType))
		{
			int perFriendDailyLimit = this._messagesPerFriendDailyByType[message.requestType];
			if (perFriendDailyLimit > 0)
			{
				int acceptedMessageCount = tracker.GetAcceptedMessageCount(message.requestType, message.senderID);
				if (acceptedMessageCount >= perFriendDailyLimit)
				{
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Only updates memory; SaveData must be called to write the count to disk.
	/// </summary>
	public void RecordMessageAccepted(MessageData message)
	{
		this._acceptedMessagesTracker.IncrementMessageCount(message.requestType, message.senderID);
	}

	public int GetTotalGrantsAccepted()
	{
		return this._acceptedMessagesTracker.GetTotalGrantsAccepted();
	}

	public int GetTotalRequestsAccepted()
	{
		return this._acceptedMessagesTracker.GetTotalRequestsAccepted();
	}

	public int GetMessageAcceptedCountByTypeAndFriend(MessageData.RequestType requestType, string friendID)
	{
		return this._acceptedMessagesTracker.GetAcceptedMessageCount(requestType, friendID);
	}

	/// <summary>
	/// A missing file keeps the tracker already held. A null result or any read exception replaces
	/// it with an empty one. Only a successful load runs SyncData, which rebuilds the lookup the
	/// deserializer does not fill.
	/// </summary>
	public void LoadData()
	{
		bool loaded = false;
		try
		{
			if (File.Exists(MessageLimitManager.PersistedDataFile))
			{
				XmlSerializer xmlSerializer = new XmlSerializer(typeof(MessageCountTracker));
				using (FileStream fileStream = new FileStream(MessageLimitManager.PersistedDataFile, FileMode.Open))
				{
					this._acceptedMessagesTracker = (xmlSerializer.Deserialize(fileStream) as MessageCountTracker);
				}
				if (this._acceptedMessagesTracker != null)
				{
					loaded = true;
					PDebug.Log("Loaded data from " + MessageLimitManager.PersistedDataFile);
				}
				else
				{
					this._acceptedMessagesTracker = new MessageCountTracker();
					PDebug.LogError("MessageLimitManager - Failed to load data (null result) from " + MessageLimitManager.PersistedDataFile);
				}
			}
			else
			{
				PDebug.Log("MessageLimitManager - No file to load at " + MessageLimitManager.PersistedDataFile);
			}
		}
		catch
		{
			this._acceptedMessagesTracker = new MessageCountTracker();
			PDebug.LogError("MessageLimitManager - Failed to load data (read exception) from " + MessageLimitManager.PersistedDataFile);
		}
		if (loaded)
		{
			this._acceptedMessagesTracker.SyncData();
		}
	}

	/// <summary>
	/// FileMode.Create overwrites any existing file. Failures are logged, not thrown.
	/// </summary>
	public void SaveData()
	{
		try
		{
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(MessageCountTracker));
			using (FileStream fileStream = new FileStream(MessageLimitManager.PersistedDataFile, FileMode.Create))
			{
				xmlSerializer.Serialize(fileStream, this._acceptedMessagesTracker);
			}
		}
		catch
		{
			PDebug.LogError("MessageLimitManager - Failed to write data to " + MessageLimitManager.PersistedDataFile);
		}
	}

	/// <summary>
	/// Saves right after a reset so the cleared counts and new reset time survive a restart.
	/// </summary>
	private void CheckForReset()
	{
		if (this._acceptedMessagesTracker.CheckForReset())
		{
			this.SaveData();
		}
	}

	/// <summary>
	/// Exposed in the component's context menu in the Unity editor. It removes only the file; the
	/// counts in memory stay as they are.
	/// </summary>
	[ContextMenu("Delete file")]
	public void DeleteData()
	{
		if (File.Exists(MessageLimitManager.PersistedDataFile))
		{
			File.Delete(MessageLimitManager.PersistedDataFile);
		}
		else
		{
			PDebug.Log("MessageLimitManager - No file to delete at " + MessageLimitManager.PersistedDataFile);
		}
	}

	public void DumpCurrentData()
	{
		this._acceptedMessagesTracker.DumpCurrentData();
	}
}

/// <summary>
/// Shared between a tracker's list and its lookup. requestTypeString holds the enum name that
/// SyncData parses back.
/// </summary>
public class MessageCountDatum
{
    [XmlAttribute]
    public string requestTypeString;

    [XmlAttribute]
    public string friendID;

    [XmlAttribute]
    public int value;
}
