/*
 * Shows one row of the message list. SetMessageData fills the labels and icon from MessageManager
 * and starts loading a friend picture. Toggling the checkbox reports the new state to the owning
 * dialog, which keeps the selection set; the row holds only the checkbox value.
 */
using UnityEngine;
using System;

public class MessageCenterRow : MonoBehaviour
{
	// ###########################################################################
	// PROPERTIES
	public UILabel titleText;
	public UILabel descriptionText;
	public UISprite icon;
	public UITexture friendPic;
	public UIToggle checkbox;
	
	/// <summary>
	/// The message data represented by this row's current state.
	/// </summary>
	[NonSerialized]
	public MessageData messageData;
	private MessageCenterDialog _dialog;
	private bool _destroyed;
	
	// ###########################################################################
	// ENGINE METHODS
	private void OnDestroy()
	{
		// Set here so that a picture callback arriving after destruction does nothing.
		_destroyed = true;
	}
	
	// ###########################################################################
	// BEHAVIOUR
	public void SetMessageData(MessageData data, MessageCenterDialog dialog)
	{
		messageData = data;
		_dialog = dialog;
		
		// Rows for the fake friend ID skip the picture load, so friendPic keeps whatever texture
		// it already had.
		if (data.senderID != MessageManager.FakeFriendID)
		{
			SharedManagers.facebookManager.LoadFriendPicture(data.senderID, SetFriendPicTexture);
		}
		
		titleText.text = MessageManager.instance.GetTitleForMessage(data);
		descriptionText.text = MessageManager.instance.GetDescriptionForMessage(data);
		icon.spriteName = MessageManager.instance.GetIconSpriteNameForMessage(data);
	}
	
	public void SetFriendPicTexture(string fbid, Texture texture)
	{
		// Test to see if we've been destroyed while loading 
		if (_destroyed)
		{
			return;
		}
		friendPic.mainTexture = texture;
	}
	
	public bool GetSelected()
	{
		return checkbox.value;
	}
	public void SetSelected(bool value)
	{
		checkbox.value = value;
	}
	
	// ###########################################################################
	// EVENT HANDLERS
	public void OnToggle()
	{
		// _dialog stays null until SetMessageData runs, so toggles made before that are not
		// reported.
		if (_dialog != null)
		{
			_dialog.OnRowSelectChange(this, checkbox.value);
		}
	}
}
