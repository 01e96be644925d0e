/*
 * Shows a scrollable checklist of friends, one row per ID, with every row selected at first, and
 * hands the chosen IDs to the OnFriendsSelected event when send is pressed. Awake caches the grid
 * and scroll view on listContainer before ShowFriends uses them. ShowFriends fills _rows and
 * _selectedFriendIDs, and the select-all, row-toggle and search handlers then keep both in step.
 * After each selection change, UpdateButtons enables send only when something is selected and
 * switches the select-all label. A subscriber can then move the dialog through ShowSendingState
 * and ShowResultState, and the confirm or close button destroys it.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class FriendSelectorDialog : MonoBehaviour
{

	/// <summary>
	/// Receives the selected IDs in the same order as the rows.
	/// </summary>
	public delegate void FriendSelectorCallback(List<string> selectedFriendIDs);

	public UIButton				sendButton;
	public UIButton				closeButton;
	public UIButton				confirmButton;
	public UIButton				selectAllButton;
	public UILabel				selectAllButtonText;
	public UILabel				statusText;
	public GameObject			listContainer;
	public UILabel				titleText;
	public UIInput				searchInput;

	/// <summary>
	/// Set from code rather than the inspector; used as the group of each metrics event sent on
	/// select-all and close.
	/// </summary>
	[NonSerialized]
	public String				telemetryGroup;

	[NonSerialized]
	public String				telemetryLocation;

	/// <summary>
	/// Overwritten by every call to ShowFriends.
	/// </summary>
	[NonSerialized]
	public MessageData.RequestType	requestType;

	private const string		SelectAllLocID = "HelpAFriendButtonSelectAll";
	const string 				DeselectAllLocID = "HelpAFriendButtonDeselectAll";

	/// <summary>
	/// String form of requestType, sent with each metrics event.
	/// </summary>
	private string				_telemetryRequestTypeName;

	public event FriendSelectorCallback OnFriendsSelected;

	public GameObject			friendRowPrefab;
	
	/// <summary>
	/// Holds the rows in the order of the ID list given to ShowFriends, which sets the order of the
	/// send callback's list.
	/// </summary>
	private List<FriendSelectorRow>	_rows;
	/// <summary>
	/// Comparing its count with _rows.Count tells whether every row is selected; an ID listed twice
	/// is stored once, so its count then stays below the row count.
	/// </summary>
	private HashSet<string>			_selectedFriendIDs;

	private string				_localizedSelectAllText;
	private string				_localizedDeselectAllText;

	private UIGrid				_grid;
	private UIScrollView		_scrollView;

	void Awake()
	{
		_grid = listContainer.GetComponent<UIGrid>();
		_scrollView = listContainer.GetComponent<UIScrollView>();
	}
	
	void Start()
	{
        _localizedSelectAllText = LocalizationManager.GetInstance().GetLocalizedString(SelectAllLocID);
        _localizedDeselectAllText = LocalizationManager.GetInstance().GetLocalizedString(DeselectAllLocID);
	}

	/// <summary>
	/// Every call builds a new row per ID and replaces both collections; useSearch only shows or
	/// hides the search field.
	/// </summary>
	public void ShowFriends(List<string> friendIDs, MessageData.RequestType requestType, string titleLocalizationID, bool useSearch = true)
	{
        titleText.text = LocalizationManager.GetInstance().GetLocalizedString(titleLocalizationID);

		this.requestType = requestType;
		_telemetryRequestTypeName = requestType.ToString();

		int friendCount = friendIDs.Count;
		_rows = new List<FriendSelectorRow>(friendCount);
		_selectedFriendIDs = new HashSet<string>();
		for (int i = 0; i < friendCount; i++)
		{
			GameObject rowGO = Instantiate(friendRowPrefab) as GameObject;
			// The row goes under the container at the container's scale and a zero position, and
			// the grid then lays it out.
			rowGO.transform.parent = listContainer.transform;
			rowGO.transform.localScale = listContainer.transform.localScale;
			rowGO.transform.position = Vector3.zero;

			FriendSelectorRow row = rowGO.GetComponent<FriendSelectorRow>();
			row.SetFriend(friendIDs[i], this);
			_rows.Add(row);
			_selectedFriendIDs.Add(friendIDs[i]); // by default, all rows are selected

			// FilterByName later switches this same active flag to hide rows that don't match.
			rowGO.SetActive(true);
		}

		// Status and confirm appear only in the sending and result states.
		statusText.gameObject.SetActive(false);
		confirmButton.gameObject.SetActive(false);

		UpdateButtons();

		// hideing and showing these often times will garble their view height
		if (searchInput != null)
		{
			searchInput.gameObject.SetActive(useSearch);
		}

		ResetGrid();
	}

	private void ResetGrid()
	{
		// Requests a new grid layout, then calls ResetPosition by name after a tiny delay, so it
		// runs once the grid has moved the rows.
		_grid.repositionNow = true;

		// The grid needs to finish repositioning before it can get a proper bounds for reset position
		_scrollView.Invoke("ResetPosition", 0.001f);
	}
	
	public void OnSelectAllButtonRelease()
	{
		// Our desired state for selecting/deselecting all is the opposite of our current state:  
		// if some rows are deselected, tapping this button should select all of them,
		// and if all rows are already selected, it should deselect all of them

		bool isSelectingAll = (_selectedFriendIDs.Count < _rows.Count);
		// i holds the row count and index walks from 0 to it. Example: with 5 rows and 3 selected,
		// 3 < 5, so every row is selected; with all 5 selected, every row is cleared.
		for(int i = _rows.Count, index = 0; index < i; index++)
		{
			// The set is updated here directly, so it matches the checkboxes whatever SetSelected
			// triggers.
			_rows[index].SetSelected(isSelectingAll);
			if(isSelectingAll)
			{
				_selectedFriendIDs.Add(_rows[index].friendID);
			}
			else
			{
				_selectedFriendIDs.Remove(_rows[index].friendID);
			}
		}

		MetricsManager.SendPELBERIXCustomEvents(telemetryGroup, telemetryLocation,
			isSelectingAll ? "SELECT_ALL" : "DESELECT_ALL", string.Empty, _telemetryRequestTypeName,
		                                string.Empty, string.Empty, false);

		UpdateButtons();
	}

	/// <summary>
	/// Called by a row's OnToggle; Add and Remove on the set ignore repeats, so a repeated state
	/// leaves the count unchanged.
	/// </summary>
	public void OnRowSelectChange(FriendSelectorRow row, bool selected)
	{
		if (selected)
		{
			_selectedFriendIDs.Add(row.friendID);
		}
		else
		{
			_selectedFriendIDs.Remove(row.friendID);
		}

		UpdateButtons();
	}


	private void UpdateButtons()
	{
		// Send stays disabled while nothing is selected.
		sendButton.isEnabled = (_selectedFriendIDs.Count > 0);

		// The label shows what a tap would do, using the same test as OnSelectAllButtonRelease.
		bool isSelectingAll = (_selectedFriendIDs.Count < _rows.Count);
		selectAllButtonText.text = isSelectingAll ? _localizedSelectAllText : _localizedDeselectAllText;
	}
	
	/// <summary>
	/// The list is built by walking _rows rather than the set, so it follows row order, and it
	/// includes selected rows that a search has hidden. Without a subscriber the dialog just
	/// destroys itself.
	/// </summary>
	public void OnSendButtonRelease()
	{
		if(OnFriendsSelected != null)
		{
			List<String> selectedIDs = new List<string>();
			for(int i = _rows.Count, index = 0; index < i; index++)
			{
				if(_selectedFriendIDs.Contains(_rows[index].friendID))
				{
					selectedIDs.Add(_rows[index].friendID);
				}
			}
			var msg = "Selected " + selectedIDs.Count + " friends";
			Debug.Log(msg);
			OnFriendsSelected(selectedIDs);
		}
		else
		{
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// The confirm button stays hidden until ShowResultState.
	/// </summary>
	public void ShowSendingState()
	{
		statusText.gameObject.SetActive(true);
		statusText.text = SharedManagers.localizationManager.GetLocalizedString("HelpAFriendSending");
		closeButton.gameObject.SetActive(false);
		sendButton.gameObject.SetActive(false);
		selectAllButton.gameObject.SetActive(false);
		listContainer.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// resultText is a localization ID, not display text.
	/// </summary>
	public void ShowResultState(String resultText)
	{
		statusText.text = SharedManagers.localizationManager.GetLocalizedString(resultText);
		confirmButton.gameObject.SetActive(true);
	}


	
	public void OnConfirmButtonRelease()
	{
		Destroy(gameObject);
	}
	
	public void OnCloseButtonRelease()
	{
		MetricsManager.SendPELBERIXCustomEvents(telemetryGroup, telemetryLocation,
		                                    "MFS_CANCEL", string.Empty, _telemetryRequestTypeName,
		                                    string.Empty, string.Empty, false);

		Destroy(gameObject);
	}


	public void OnSearchTextChanged()
	{
		string searchString = searchInput.value; 
		FilterByName(searchString);
	}

	/// <summary>
	/// A case-insensitive substring match against each row's lowercased name: "AN" becomes "an" and
	/// shows every row whose name contains it. An empty search matches every row, because IndexOf
	/// of "" is 0.
	/// </summary>
	private void FilterByName(string searchString)
	{
		searchString = searchString.ToLower();

		for(int i = 0; i < _rows.Count; i++)
		{
			string rowName = _rows[i].lowercaseFriendName;

			// Friend rows are already set up with their full friend lists; 
			// for each row in the list, determine if its friend's name contains the search string and show or hide the row accordingly
			_rows[i].gameObject.SetActive(rowName.IndexOf(searchString) >= 0);
		}

		// Lays the grid out again so the visible rows close the gaps left by hidden ones.
		ResetGrid();
	}

}
