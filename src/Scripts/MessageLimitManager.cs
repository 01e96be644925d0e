using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

[XmlRoot("MessageCountTracker")]
public class MessageCountTracker
{
	[XmlAttribute]
	public string lastResetTimeString;

	[XmlArray("DataList"), XmlArrayItem("DataEntry")]
	public List<MessageCountDatum> serializableData;

	private Dictionary<MessageData.RequestType, Dictionary<string, MessageCountDatum>> _messageCountByTypeAndFriend;

	private int _totalGrantsAccepted;

	private int _totalRequestsAccepted;

	public MessageCountTracker()
	{
		this.serializableData = new List<MessageCountDatum>();
		this.lastResetTimeString = DateTime.UtcNow.ToString();
		MessageData.RequestType[] allTypes = MessageData.AllTypes;
		int num = allTypes.Length;
		this._messageCountByTypeAndFriend = new Dictionary<MessageData.RequestType, Dictionary<string, MessageCountDatum>>(num);
		for (int i = 0; i < num; i++)
		{
			this._messageCountByTypeAndFriend.Add(allTypes[i], new Dictionary<string, MessageCountDatum>());
		}
	}

	public void CopyData(MessageCountTracker trackerToCopy)
	{
		this.lastResetTimeString = trackerToCopy.lastResetTimeString;
		this.serializableData = trackerToCopy.serializableData.ConvertAll(d => new MessageCountDatum { requestTypeString = d.requestTypeString, friendID = d.friendID, value = d.value });
		this.SyncData();
	}

	public void SyncData()
	{
		this.Clear(false);
		try
		{
			int count = this.serializableData.Count;
			for (int i = 0; i < count; i++)
			{
				MessageCountDatum messageCountDatum = this.serializableData[i];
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
			this.Clear(true);
		}
	}

	public void Clear(bool includeSerializable = true)
	{
		MessageData.RequestType[] allTypes = MessageData.AllTypes;
		int num = allTypes.Length;
		for (int i = 0; i < num; i++)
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

	public bool CheckForReset()
	{
		DateTime dateTime = DateTime.UtcNow;
		bool flag2;
		flag2 = DateTime.TryParse(lastResetTimeString,
			System.Globalization.CultureInfo.CurrentCulture,
			System.Globalization.DateTimeStyles.None,
			out dateTime);
		bool flag = flag2;
		if (!flag || dateTime.AddHours((double)MessageLimitManager.hoursBetweenMessageLimitResets) < DateTime.UtcNow)
		{
			this.Clear(true);
			return true;
		}
		return false;
	}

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
		int num = allTypes.Length;
		for (int i = 0; i < num; i++)
		{
			string typeName = allTypes[i].ToString();
			PDebug.Log("Starting type " + typeName);
			Dictionary<string, MessageCountDatum> dictionary = this._messageCountByTypeAndFriend[allTypes[i]];
			foreach (string current in dictionary.Keys)
			{
				PDebug.Log(string.Concat(new object[]
				{
					"Type ",
					typeName,
					" friendID ",
					current,
					" count ",
					dictionary[current].value
				}));
			}
		}
		PDebug.Log("Total grants: " + this._totalGrantsAccepted);
		PDebug.Log("Total requests: " + this._totalRequestsAccepted);
		PDebug.Log("Last reset time: " + this.lastResetTimeString);
	}
}

[System.Serializable]
public class MessageTypeValueEntry
{
	public MessageData.RequestType type;

	public int value;
}

public class MessageLimitManager : MonoBehaviour , ABTestable
{
	private static MessageLimitManager _instance;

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

	public List<MessageTypeValueEntry> messagesPerFriendDaily;

	private Dictionary<MessageData.RequestType, int> _messageCapsByType;

	private Dictionary<MessageData.RequestType, int> _messageExpirationsByType;

	private Dictionary<MessageData.RequestType, int> _messagesPerFriendDailyByType;

	public int totalGrantsAcceptedPerDayCap = 100;

	public int totalRequestsAcceptedPerDayCap;

	private MessageCountTracker _temporaryTracker;

	private MessageCountTracker _acceptedMessagesTracker;

	private MessageManager _msgManager;

	private bool _limitByNeed = true;

	public static int hoursBetweenMessageLimitResets = 24;

	public static MessageLimitManager instance
	{
		get
		{
			return MessageLimitManager._instance;
		}
	}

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
			Dictionary<string, int> dictionary = new Dictionary<string, int>();
			Dictionary<string, int> dictionary2 = new Dictionary<string, int>();
			Dictionary<string, int> dictionary3 = new Dictionary<string, int>();
			GameDataTunables.GetMessageSettings(ref dictionary, ref dictionary2, ref dictionary3, ref this.maxMessagesShown, ref this.totalGrantsAcceptedPerDayCap, ref this.totalRequestsAcceptedPerDayCap);
			foreach (string current in dictionary.Keys)
			{
				MessageData.RequestType requestType = (MessageData.RequestType)Enum.Parse(typeof(MessageData.RequestType), current, true);
				this._messageCapsByType[requestType] = dictionary[current];
				this._messageExpirationsByType[requestType] = dictionary2[current];
				this._messagesPerFriendDailyByType[requestType] = dictionary3[current];
			}
		}
		this.LoadData();
		this._msgManager = base.GetComponent<MessageManager>();
        SharedManagers.abTestManager.RegisterTestable(this);
	}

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

	public void ApplyABTestVariables(Dictionary<string, string> variables)
	{
		foreach (string text in variables.Keys)
		{
			string valueString = variables[text];
			int intVal = 0;
			string text2 = text;
			switch (text2)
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

	public List<MessageData> ApplyHardMessageFilter(List<MessageData> incomingMessages)
	{
		List<MessageData> list = new List<MessageData>();
		int count = incomingMessages.Count;
		Dictionary<MessageData.RequestType, int> dictionary = new Dictionary<MessageData.RequestType, int>();
		PersistedDataManager instance = PersistedDataManager.instance;
		bool flag = string.IsNullOrEmpty(instance.GetCrewGateName()) || instance.IsCrewGateCompleted();
		for (int i = 0; i < count; i++)
		{
			MessageData messageData = incomingMessages[i];
			int num = 0;
			if (this._messageCapsByType.ContainsKey(messageData.requestType))
			{
				num = this._messageCapsByType[messageData.requestType];
			}
			bool flag2 = num > 0;
			int maxValue = 0;
			if (this._messageExpirationsByType.ContainsKey(messageData.requestType))
			{
				maxValue = this._messageExpirationsByType[messageData.requestType];
			}
			bool flag3 = maxValue > 0;
			int num2 = 0;
			bool flag4 = dictionary.TryGetValue(messageData.requestType, out num2);
			if (!flag4)
			{
				dictionary[messageData.requestType] = 0;
			}
			if ((messageData.requestType == MessageData.RequestType.GrantCrew && flag) || (flag3 && messageData.sentTime.AddDays((double)maxValue) < DateTime.Now) || (flag2 && num2 >= num))
			{
				list.Add(messageData);
			}
			else
			{
				dictionary[messageData.requestType]++;
			}
		}
		return list;
	}

	public List<MessageData> ApplySoftMessageFilter(List<MessageData> allMessages)
	{
		this.CheckForReset();
		this._temporaryTracker.CopyData(this._acceptedMessagesTracker);
		List<MessageData> list = new List<MessageData>();
		allMessages.Sort(new Comparison<MessageData>(this.MessagePrioritizeGrantSort));
		int num = LifeManager.CalculateMaxLives() - LifeManager.instance.GetLifeCount();
		int num2 = 0;
		MetaMapCrewGate crewGateForLevel = MetaMapManager.instance.GetCrewGateForLevel(PersistedDataManager.instance.GetCrewGateName());
		if (crewGateForLevel != null)
		{
			num2 = crewGateForLevel.GetEmptyFriendSlotCount();
		}
		PDebug.Log("MessageLimitManager - need-based filters: lives to fill " + num + ", crew to fill " + num2);
		int num3 = 0;
		int count = allMessages.Count;
		for (int i = 0; i < count; i++)
		{
			MessageData messageData = allMessages[i];
			bool flag = false;
			if (this.CanAcceptMessage(messageData, this._temporaryTracker))
			{
				if (this._limitByNeed)
				{
					switch (messageData.requestType)
					{
					case MessageData.RequestType.GrantLife:
					case MessageData.RequestType.ReturnLife:
						if (num > 0)
						{
							flag = true;
							num--;
						}
						break;
					case MessageData.RequestType.GrantCrew:
						if (num2 > 0)
						{
							flag = true;
							num2--;
						}
						break;
					default:
						flag = true;
						break;
					}
				}
				else
				{
					flag = true;
				}
			}
			if (flag)
			{
				list.Add(messageData);
				this._temporaryTracker.IncrementMessageCount(messageData.requestType, messageData.senderID);
				num3++;
				if (num3 >= this.maxMessagesShown)
				{
					break;
				}
			}
		}
		PDebug.Log("MessageLimitManager - " + list.Count + " messages passed the soft filter");
		return list;
	}

	private int MessagePrioritizeGrantSort(MessageData a, MessageData b)
	{
		bool flag = MessageManager.IsMessageGrant(a.requestType);
		bool flag2 = MessageManager.IsMessageGrant(b.requestType);
		int result;
		if (flag && !flag2)
		{
			result = -1;
		}
		else if (flag2 && !flag)
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		return result;
	}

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
			int num = this._messagesPerFriendDailyByType[message.requestType];
			if (num > 0)
			{
				int acceptedMessageCount = tracker.GetAcceptedMessageCount(message.requestType, message.senderID);
				if (acceptedMessageCount >= num)
				{
					return false;
				}
			}
		}
		return true;
	}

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

	public void LoadData()
	{
		bool flag = false;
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
					flag = true;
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
		if (flag)
		{
			this._acceptedMessagesTracker.SyncData();
		}
	}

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

	private void CheckForReset()
	{
		if (this._acceptedMessagesTracker.CheckForReset())
		{
			this.SaveData();
		}
	}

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

public class MessageCountDatum
{
    [XmlAttribute]
    public string requestTypeString;

    [XmlAttribute]
    public string friendID;

    [XmlAttribute]
    public int value;
}
