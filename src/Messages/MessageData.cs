/*
 * Holds one request message: its ID, its kind, its sender's name and ID, and when it was sent.
 */
using UnityEngine;

public class MessageData {
  public enum RequestType
  {
    RequestLife,
    GrantLife,
    ReturnLife,
    RequestCrew,
    GrantCrew
  }

  /// <summary>
  /// Lists every RequestType value in declaration order.
  /// </summary>
  public static RequestType[] AllTypes = new RequestType[] {
    RequestType.RequestLife,
    RequestType.GrantLife,
    RequestType.ReturnLife,
    RequestType.RequestCrew,
    RequestType.GrantCrew
  };

  public string messageID;
  public string senderName;
  public string senderID;
  public RequestType requestType;
  public System.DateTime sentTime;

  public MessageData(string messageID, RequestType requestType, string senderName, string senderID, System.DateTime sentTime)
  {
    this.messageID = messageID;
    this.requestType = requestType;
    this.senderName = senderName;
    this.senderID = senderID;
    this.sentTime = sentTime;
  }

  public override string ToString()
  {
    // Reads as the request type, the sender name and sentTime in its default string format.
    return requestType.ToString() + " from " + senderName + " at " + sentTime.ToString();
  }
}
