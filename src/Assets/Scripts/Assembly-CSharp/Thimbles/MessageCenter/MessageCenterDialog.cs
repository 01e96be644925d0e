using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Moves between three states: the message list, sending, and a result with a confirm button.
/// </summary>
public class MessageCenterDialog : MonoBehaviour
{
	// ###########################################################################
	// CONSTANT DATA
	
	private const string SelectAllLocID = "HelpAFriendButtonSelectAll";
	private const string DeselectAllLocID = "HelpAFriendButtonDeselectAll";
	
	// ###########################################################################
	// PROPERTIES
	public GameObject closeButton;

	public GameObject listContainer;
	public UIButton selectAllButton;
	public UIButton acceptButton;
	public UILabel statusText;
	public UILabel selectAllButtonText;
	public UIButton confirmButton;

	public GameObject messageRowPrefab;
	
	private string _localizedSelectAllText;
	private string _localizedDeselectAllText;
	
	/// <summary>
	/// Set by the system in some cases to indicate from where this dialog was summoned for the purpose of Telemetry
	/// </summary>
	[NonSerialized]
	public string telemetryLocation;
	
	public event Action OnDialogClose;
	
	private UIGrid _grid;
	private UIScrollView _scrollView;
	private List<MessageCenterRow> _rows;

	private HashSet<MessageData> _selectedMessages;
	
	/// <summary>
	/// Set when there are no messages, so confirm closes the dialog instead of reopening an empty
	/// list.
	/// </summary>
	private bool _forceDialogCloseFromResult = false;

	// ###########################################################################
	// ENGINE METHODS
	private void Start()
	{
		// The row list and selection set are created here, and ShowMessagesState depends on them.
		_grid = listContainer.GetComponent<UIGrid>();
		_scrollView = listContainer.GetComponent<UIScrollView>();
		_rows = new List<MessageCenterRow>();
		_selectedMessages = new HashSet<MessageData>();
		
		statusText.gameObject.SetActive(false);
		confirmButton.gameObject.SetActive(false);
		
		_localizedSelectAllText = LocalizationManager.GetInstance().GetLocalizedString(SelectAllLocID);
		_localizedDeselectAllText = LocalizationManager.GetInstance().GetLocalizedString(DeselectAllLocID);
	}
	
	// ###########################################################################
	// START/END STATES
	private void ShowMessagesState()
	{
		statusText.gameObject.SetActive(false);
		confirmButton.gameObject.SetActive(false);
		
		closeButton.gameObject.SetActive(true);
		acceptButton.gameObject.SetActive(true);
		selectAllButton.gameObject.SetActive(true);
		listContainer.gameObject.SetActive(true);
		
		List<MessageData> messages = MessageManager.instance.GetFilteredMessages();
		// Null means the messages are not fetched yet; the list is left unbuilt.
		if (messages == null)
		{
			PDebug.LogError("Trying to show message center dialog before messages are retrieved.");
			return;
		}

		//Auto close the dialog If No avaialble message.
		if (messages.Count == 0)
		{
			_forceDialogCloseFromResult = true;
			ShowResultState("MessageCenterHitLimit");
			return;
		}
		
		BuildMessageList(messages);
		UpdateButtons();
		ResetGrid();
	}
	
	/// <summary>
	/// Reuses existing rows by index, creates missing ones and destroys the surplus. With 5 rows
	/// and 3 messages, rows 3 and 4 are destroyed and the list is trimmed to 3.
	/// </summary>
	private void BuildMessageList(List<MessageData> messages)
	{
		int messageCount = messages.Count;
		int rowCount = _rows.Count;
		// Update & add
		for (int i = 0; i < messageCount; ++i)
		{
			MessageData msg = messages[i];
			MessageCenterRow row = null;
			if (i >= rowCount)
			{
				GameObject go = Instantiate(messageRowPrefab) as GameObject;
				go.transform.parent = listContainer.transform;
				go.transform.localScale = listContainer.transform.localScale;
				go.transform.position = Vector3.zero;
				go.SetActive(true);
				row = go.GetComponent<MessageCenterRow>();
				_rows.Add(row);
			}
			else
			{
				row = _rows[i];
			}
			
			row.SetMessageData(msg, this);
			// Every row starts unselected after a rebuild.
			row.SetSelected(false);
		}
		
		// Clean up unused rows at the end of our list
		if (rowCount > messageCount)
		{
			List<MessageCenterRow> rowsToDestroy = _rows.GetRange(messageCount, rowCount-messageCount);
			// Trim the list before destroying, so _rows never holds destroyed rows.
			_rows = _rows.GetRange(0, messageCount);
			for (int i = 0, iMax = rowCount - messageCount; i < iMax; ++i)
			{
				Destroy(rowsToDestroy[i].gameObject);
			}
		}
		rowCount = _rows.Count;
	}

	public void OnScaleTweenFinished()
	{
		ShowMessagesState();
	}

	// ###########################################################################
	// BEHAVIOUR
	private void ResetGrid()
	{
		_grid.repositionNow = true;
		// The short delay gives the grid time to apply the reposition before the scroll view
		// resets.
		this.InvokeAsync(0.001f, ResetClipping);
	}
	private void ResetClipping()
	{
		_scrollView.ResetPosition();
	}
	/// <summary>
	/// Used by the message center row, to inform about changes to the selection state of the checkbox
	/// </summary>
	/// <param name="row"> The reference to the calling row </param>
	/// <param name="selected"> The state of the checkbox at the calling row </param>
	public void OnRowSelectChange(MessageCenterRow row, bool selected)
	{
		if (selected)
		{
			// The set makes a repeated add or remove of the same message harmless.
			_selectedMessages.Add(row.messageData);
		}
		else
		{
			_selectedMessages.Remove(row.messageData);
		}
		UpdateButtons();
	}
	private void UpdateButtons()
	{
		acceptButton.isEnabled = (_selectedMessages.Count > 0);
		// Select all is offered while any row is unselected. With 3 rows and 2 selected it reads
		// Select All, and with all 3 selected it reads Deselect All.
		bool selectAll = _selectedMessages.Count < _rows.Count;
		selectAllButtonText.text = selectAll ? _localizedSelectAllText : _localizedDeselectAllText;
	}
	
	// ###########################################################################
	// EVENT HANDLER
	/// <summary> React to the user tapping the accept button</summary>
	public void OnAcceptButtonRelease()
	{
		// Collects in row order, and only messages that still have a row.
		int numRows = _rows.Count;
		List<MessageData> messagesToHandle = new List<MessageData>();
		for (int i = 0; i < numRows; ++i)
		{
			if (_selectedMessages.Contains(_rows[i].messageData))
				messagesToHandle.Add(_rows[i].messageData);
		}
		// On success it waits in the sending state. Otherwise it reopens the list if incoming
		// messages remain, else it closes.
		if (MessageManager.instance.BulkAcceptMessages(messagesToHandle))
		{
			ShowSendingState();
		}
		else if(MessageManager.instance.GetIncomingMessageCount() > 0)
		{
			ShowMessagesState();
		}
		else
		{
			DoDialogClose();
		}
	}

	public void OnSelectAllButtonRelease()
	{
		// Uses the same rule as UpdateButtons: if any row is unselected, all are selected,
		// otherwise all are cleared.
		bool selectAll = _selectedMessages.Count < _rows.Count;
		for (int i = 0, iMax = _rows.Count; i < iMax; ++i)
		{
			_rows[i].SetSelected(selectAll);
			// Directly modify our selected messages, but don't call OnSelectedChanged because we'll fix button state after looping
			if (selectAll)
			{
				_selectedMessages.Add(_rows[i].messageData);
			}
			else
			{
				_selectedMessages.Remove(_rows[i].messageData);
			}
		}
		UpdateButtons();
	}
	
	/// <summary>
	/// Used by the UI when user taps the close button.
	/// </summary>
	public void OnCloseButtonRelease()
	{
		DoDialogClose();
	}

	/// <summary>
	/// Used by the UI when user taps the confirm button.
	/// </summary>
	public void OnConfirmButtonRelease()
	{
		// Reopens the list only when it was not closed as empty and messages are still waiting.
		if(!_forceDialogCloseFromResult && MessageManager.instance.GetIncomingMessageCount() > 0)
		{
			ShowMessagesState();
		}
		else
		{
			DoDialogClose();
		}
	}

	/// <summary>
	/// Listeners are notified before the object is destroyed.
	/// </summary>
	private void DoDialogClose()
	{
		if (OnDialogClose != null)
		{
			OnDialogClose();
		}
		Destroy(gameObject);
	}

	/// <summary>
	/// Every button, close included, is hidden, so the dialog stays until a result state is shown.
	/// </summary>
	public void ShowSendingState()
	{
		statusText.gameObject.SetActive(true);
		statusText.text = SharedManagers.localizationManager.GetLocalizedString("HelpAFriendSending");
		
		closeButton.gameObject.SetActive(false);
		acceptButton.gameObject.SetActive(false);
		selectAllButton.gameObject.SetActive(false);
		listContainer.gameObject.SetActive(false);
		confirmButton.gameObject.SetActive(false);
	}

	/// <summary>
	/// resultText is a localization ID, not display text.
	/// </summary>
	public void ShowResultState(string resultText)
	{		
		statusText.gameObject.SetActive(true);
		statusText.text = SharedManagers.localizationManager.GetLocalizedString(resultText);
		
		closeButton.gameObject.SetActive(true);
		acceptButton.gameObject.SetActive(false);
		selectAllButton.gameObject.SetActive(false);
		listContainer.gameObject.SetActive(false);
		confirmButton.gameObject.SetActive(true);
	}
}
