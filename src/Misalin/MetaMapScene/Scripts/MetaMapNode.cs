/*
 * A map node shows one level as locked or unlocked, shows its earned stars and friend pictures,
 * and starts loading the level when tapped. Start calls UpdateState. At play time UpdateState
 * reads saved progress; in the editor it uses only the alwaysUnlocked flag and picks the node
 * button variant. Both paths end in SetLocked. ProcessClick only sets a flag after checking lives,
 * and LateUpdate does the load, choosing the level within a series from saved state. Friend
 * pictures are kept in a list and offset by their index, and a tap on one tweens them all between
 * a collapsed fan and an expanded row, which collapses again after a delay.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TouchScript.Gestures;
using TouchScript.Events;

/// <summary>
/// One look of a node for a given node type; in the editor, UpdateState shows the variant whose
/// type matches the node and hides the others.
/// </summary>
[Serializable]
public class MetaMapNodeButton
{
	public MetaMapNodeType nodeType;
	public GameObject lockedBase;
	public GameObject lockedButton;
	public GameObject unlockedBase;
	public GameObject unlockedButtonUp;
	public GameObject unlockedButtonDown;

	/// <summary>
	/// All five parts are switched together, and any part left unassigned is skipped, so a variant
	/// may leave some of them empty.
	/// </summary>
	public void SetActive( bool isActive )
	{
		SetActiveIfNotNull( lockedBase, isActive );
		SetActiveIfNotNull( lockedButton, isActive );
		SetActiveIfNotNull( unlockedBase, isActive );
		SetActiveIfNotNull( unlockedButtonUp, isActive );
		SetActiveIfNotNull( unlockedButtonDown, isActive );
	}

	private void SetActiveIfNotNull( GameObject go, bool isActive )
	{
		if( go != null )
		{
			go.SetActive( isActive );
		}
	}
}

/// <summary>
/// Running in edit mode makes Start and UpdateState run in the editor too, which is why UpdateState
/// branches on Application.isPlaying.
/// </summary>
[ExecuteInEditMode]
public class MetaMapNode : MetaMapClickable
{
	private const string MoreFriendsStringID = "MetaMapFriendIndicatorMoreFriends";
	/// <summary>
	/// Collapsed and Expanded are resting layouts; while Tweening, taps on friend pictures are
	/// ignored until a tween completion callback sets the next resting state.
	/// </summary>
	private enum FriendPicsState { Collapsed, Tweening, Expanded }

	public bool alwaysUnlocked;
	public string text;
	public string levelSceneName;
	public MetaMapNodeType nodeType;

	public GameObject lockedSprite;
	public GameObject unlockedSprite;
	public tk2dTextMesh textMesh;
	public GameObject[] starSprites;
	public string openURLOnClick;

	// New Data for Level Node 
	public MetaMapNodeButton[] nodeButtons;

	public GameObject friendPicPrefab;
	public GameObject expandedFriendPicPrefab;
	public int maxFriendsDisplayed;
	/// <summary>
	/// Offsets scale with the picture's index: in the collapsed layout the picture at index 2 sits
	/// 2/6 right and 2/6 up from the first, and in the expanded layout it sits 2 × 1.75 = 3.5
	/// right.
	/// </summary>
	public float FriendPicXOffsetExpanded = 1.75f;
	public float FriendPicXOffsetCollapsed = 1.0f / 6.0f;
	public float FriendPicYOffsetCollapsed = 1.0f / 6.0f;
	public float FriendPicZOffset = 0.001f;
	public float FriendPicTweenTime = 1.0f / 3.0f;
	public float timeToCollapseFriendIndicators = 2.0f;

	private bool _locked = true;
	/// <summary>
	/// -1 means the scene index has not been looked up yet; GetLevelSceneIndex fills it on first
	/// use.
	/// </summary>
	private int _levelSceneIndex = -1;
	/// <summary>
	/// Counts friends beyond maxFriendsDisplayed; all of them share a single "more friends"
	/// indicator.
	/// </summary>
	private int _additionalFriends = 0;
	/// <summary>
	/// Set by ProcessClick and cleared by LateUpdate, so each accepted tap triggers exactly one
	/// load.
	/// </summary>
	private bool _loadLevel = false;
	private List<GameObject> _friendPics;
	private FriendPicsState _friendPicsState;
	/// <summary>
	/// True while a drag is moving over this node, so the tap that ends a drag does not open the
	/// level.
	/// </summary>
	private bool _panning;

	void Start ()
	{
		UpdateState();

		// disable the TouchScript and collider of the locked sprite
		TapGesture tap = lockedSprite.GetComponent<TapGesture>();
		BoxCollider boxCollider = lockedSprite.GetComponent<BoxCollider>();
	
		// hook up the pan gesture
		PanGesture pan = lockedSprite.GetComponent<PanGesture>();
		// Both sprites forward pans, so the map can be dragged whichever sprite is active.
		pan.StateChanged += OnPan;
		pan = unlockedSprite.GetComponent<PanGesture>();
		pan.StateChanged += OnPan;

		// set the locked items to not be active
		tap.enabled = false;
		boxCollider.enabled = false;
	}

	/// <summary>
	/// Every pan state goes to the background controller so the map scrolls even when a drag starts
	/// on a node; states other than Changed-with-a-touch and Ended leave _panning as it was.
	/// </summary>
	void OnPan( object sender, GestureStateChangeEventArgs e )
	{
		MetaMapManager.instance.backgroundController.OnPanStateChanged( sender, e );

		PanGesture gesture = (PanGesture)sender;

		if( e.State == Gesture.GestureState.Changed && gesture.ActiveTouches.Count >= 1 )
		{
			_panning = true;
		}
		else if( e.State == Gesture.GestureState.Ended )
		{
			_panning = false;
		}
	}

	protected override tk2dUIItem GetUIItem()
	{
		return unlockedSprite.GetComponent<tk2dUIItem>();
	}
	
	/// <summary>
	/// A level is blocked only when it is the saved crew gate, that gate is not completed, and
	/// gating is enabled for it; all three must hold.
	/// </summary>
	private bool IsBlockedByCrewGate()
	{
		PersistedDataManager pdm = PersistedDataManager.instance;
		return ( pdm.GetCrewGateName() == levelSceneName && !pdm.IsCrewGateCompleted() && CrewGateManager.instance.IsCrewGateEnabled( levelSceneName ) );
	}

	public void UpdateState()
	{
		if( Application.isPlaying)
		{
			PersistedDataManager pdm = PersistedDataManager.instance;
			bool isLocked = pdm.IsLevelLocked(levelSceneName) || IsBlockedByCrewGate();
			// A node marked alwaysUnlocked that would otherwise be locked is unlocked in saved
			// data and saved at once, so later reads of the saved data agree.
			if( isLocked && alwaysUnlocked )
			{
				isLocked = false;
				pdm.UnlockLevel( levelSceneName );
				pdm.Save();
			}
			SetLocked(isLocked);
			if( nodeType != MetaMapNodeType.BossBattle )
			{
				// Stars are capped by the sprite count: 3 sprites and 5 saved stars shows 3. This
				// loop only turns stars on, and boss battle nodes skip it.
				int starCount = Math.Min( starSprites.Length, PersistedDataManager.instance.GetLevelMaxStars( levelSceneName ));
				for(int i = 0; i < starCount; i++)
				{
					starSprites[i].SetActive( true );
				}
			}
		}
		else
		{
			// No saved data is read in the editor; the locked state comes only from
			// alwaysUnlocked.
			SetLocked( !alwaysUnlocked );
			MetaMapNodeButton activeNodeButton = null;
			// Non-matching variants are hidden inside the loop, but the match is only remembered,
			// so a part it shares with a hidden variant still ends up visible.
			for( int i = 0, count = nodeButtons.Length; i < count; ++i )
			{
				MetaMapNodeButton nodeButton = nodeButtons[ i ];
				if( nodeButton.nodeType == nodeType )
				{
					activeNodeButton = nodeButton;
				}
				else
				{
					nodeButton.SetActive( false );
				}
			}

			// active node type chosen last
			if( activeNodeButton != null )
			{
				activeNodeButton.SetActive( true );
			}
		}
	}

	/// <summary>
	/// Exactly one of the two sprites is active. The label is refreshed only when unlocked and is
	/// hidden while locked.
	/// </summary>
	public void SetLocked( bool newValue )
	{
		_locked = newValue;
		lockedSprite.SetActive( _locked );
		unlockedSprite.SetActive( !_locked );
		if( !_locked )
		{
			textMesh.text = text;
			textMesh.Commit();
		}
		textMesh.gameObject.SetActive( _locked == false );
	}

	public override void ProcessClick()
	{
		if( _panning )
			return;

		MetaMapManager mgr = MetaMapManager.instance;

		string loc = "MAP_NODE";
		MetricsManager.SendEADPCustomEvents( "2646", loc, String.Empty, String.Empty,String.Empty, String.Empty, String.Empty, false);

		// With lives available, only the flag and the music change here, and the load waits for
		// LateUpdate; otherwise the life bank dialog opens, tagged with the same location as the
		// metrics event.
		if( LifeManager.instance.CanPlayLevel( levelSceneName ) )
		{
			_loadLevel = true;
			MusicManager musicManager = GameObject.FindGameObjectWithTag("SoundEngine").GetComponent<MusicManager>();
			if( nodeType == MetaMapNodeType.BossBattle )
			{
				musicManager.BossBattleMusicState( SoundManager.AudioStates.Boss_Loading_Level );
			}
			else
			{
				musicManager.UpdateMusicState ( SoundManager.AudioStates.LoadingLevel );
			}
		}
		else
		{
			mgr.uiController.ShowLifeBankDialog( loc );
		}
	}

	private void LateUpdate()
	{
		if( _loadLevel )
		{
			_loadLevel = false;

			LevelManager levelMgr = SharedManagers.levelManager;
			string levelToLoad = levelSceneName;
			// An uncompleted level in a series is redirected by the saved series index: a level at
			// index 10 with series index 2 loads the scene at index 12.
			if( levelMgr.isLevelInSeries( levelSceneName ) && !levelMgr.HasCompletedLevel( levelSceneName ) )
			{
				int seriesIndex = PersistedDataManager.instance.GetBossBattleCurrentSeriesIndex();
				int index = levelMgr.GetLevelIndex( levelSceneName ) + seriesIndex;
				levelToLoad = levelMgr.GetLevelSceneName( index );
			}
			if( levelMgr.IsLevelAvailable( levelToLoad ) )
			{
				// Unpress the button's untapped state.
				tk2dUIItem uiItem = unlockedSprite.GetComponent<tk2dUIItem>();
				uiItem.Press( uiItem.Touch, null );

				levelMgr.LoadLevel( levelToLoad, true );
			}
			else
			{
				MetaMapManager.instance.ShowLoadingDialog( levelToLoad );
			}
			// The URL opens whichever branch ran, after either the load or the loading dialog.
			if(openURLOnClick != null && openURLOnClick.Length > 0)
			{
				Application.OpenURL(openURLOnClick);
			}
		}
	}

	public int GetLevelSceneIndex()
	{
		if( _levelSceneIndex < 0 )
		{
			_levelSceneIndex = SharedManagers.levelManager.GetLevelIndex( levelSceneName );
		}

		return _levelSceneIndex;
	}
	
	/// <summary>
	/// When the display is full the friend is added to the "more" count and null is returned, so
	/// callers must handle null. The first picture uses friendPicPrefab, and later ones use the
	/// expanded prefab.
	/// </summary>
	public GameObject CreateFriendIndicator()
	{
		if( CanShowAnotherFriend() == false )
		{
			AddNonDisplayedFriend();
			return null;
		}

		GameObject friendIndicatorPrefabToUse = _friendPics == null || _friendPics.Count == 0 ? friendPicPrefab : expandedFriendPicPrefab;
		GameObject picGameObject = (GameObject)Instantiate( friendIndicatorPrefabToUse );

		AddFriendPic( picGameObject.GetComponent<MetaMapFriendIndicator>() );

		return picGameObject;
	}

	/// <summary>
	/// Returns true before any picture exists, because AddFriendPic creates the list lazily.
	/// </summary>
	bool CanShowAnotherFriend()
	{
		if( _friendPics == null )
			return true;

		return ( _friendPics.Count < maxFriendsDisplayed );
	}

	/// <summary>
	/// Position and scale are read before reparenting and written back afterwards, so the prefab's
	/// local values become relative to the node. The offset uses the count before the add, so the
	/// first picture has index 0 and no offset.
	/// </summary>
	void AdjustFriendPicPositionAndAddToList( GameObject friendPic )
	{
		Transform transform = friendPic.transform;
		Vector3 localPosition = transform.localPosition;
		Vector3 localScale = transform.localScale;

		// make the friend indicator a child of the node
		transform.parent = gameObject.transform;
		transform.localPosition = localPosition;
		transform.localScale = localScale;

		int numExistingFriendPics = _friendPics.Count;
		_friendPics.Add( friendPic.gameObject );

		localPosition.x += GetFriendPicOffsetX( numExistingFriendPics, _friendPicsState );
		localPosition.y += GetFriendPicOffsetY( numExistingFriendPics, _friendPicsState );
		localPosition.z += FriendPicZOffset * numExistingFriendPics;
		transform.localPosition = localPosition;
	}

	/// <summary>
	/// The first overflow creates one extra indicator at the end of the list; later overflows reuse
	/// the last list entry and only update the {COUNT} number in its text.
	/// </summary>
	public void AddNonDisplayedFriend()
	{
		++_additionalFriends;

		GameObject friendPic;

		if( _additionalFriends == 1 )
		{
			friendPic = (GameObject)Instantiate( expandedFriendPicPrefab );
			AdjustFriendPicPositionAndAddToList( friendPic );
		}
		else
		{
			friendPic = _friendPics[ _friendPics.Count - 1 ];
		}

		MetaMapFriendIndicator friendIndicator = friendPic.GetComponent<MetaMapFriendIndicator>();
		friendIndicator.picPlaceholder.SetActive( false );
		friendIndicator.text.gameObject.SetActive( true );

		friendIndicator.text.text = SharedManagers.localizationManager.GetLocalizedString( MoreFriendsStringID, new Dictionary<string, string>(){ {"{COUNT}", _additionalFriends.ToString()} } );
		friendIndicator.text.Commit();
	}

	/// <summary>
	/// Only pictures added here get the click handler that toggles the layout.
	/// </summary>
	public void AddFriendPic( MetaMapFriendIndicator friendPic )
	{
		if( _friendPics == null )
			_friendPics = new List<GameObject>();

		AdjustFriendPicPositionAndAddToList( friendPic.gameObject );

		tk2dUIItem item = friendPic.picPlaceholder.GetComponent<tk2dUIItem>();
		item.OnClick += OnFriendPicClick;
	}

	/// <summary>
	/// When the node lies right of world x = 0 the offset is negated, so the pictures spread toward
	/// x = 0: index 3 expanded gives 5.25, which becomes -5.25.
	/// </summary>
	float GetFriendPicOffsetX( int index, FriendPicsState state )
	{
		float offsetX = 0.0f;
		if( state == FriendPicsState.Collapsed )
		{
			offsetX = FriendPicXOffsetCollapsed * index;
		}
		else
		{
			GameObject friendPic = _friendPics[ index ];
			offsetX = FriendPicXOffsetExpanded * index;
		}

		if( transform.position.x > 0.0f )
		{
			offsetX *= -1.0f;
		}

		return offsetX;
	}

	/// <summary>
	/// The expanded layout has no vertical offset, so the pictures form a flat row.
	/// </summary>
	float GetFriendPicOffsetY( int index, FriendPicsState state )
	{
		float offsetY = 0.0f;
		if( state == FriendPicsState.Collapsed )
		{
			offsetY = FriendPicYOffsetCollapsed * index;
		}

		return offsetY;
	}

	public void RemoveFriendPic( GameObject friendPic )
	{
		MetaMapFriendIndicator indicator = friendPic.GetComponent<MetaMapFriendIndicator>();
		tk2dUIItem item = indicator.picPlaceholder.GetComponent<tk2dUIItem>();
		item.OnClick -= OnFriendPicClick;

		_friendPics.Remove( friendPic );
	}

	/// <summary>
	/// Also called from the delayed Invoke after expanding, which collapses the row. It does
	/// nothing while tweening or when there is one picture or none.
	/// </summary>
	void OnFriendPicClick()
	{
		if( _friendPicsState == FriendPicsState.Tweening )
			return;

		int numPics = _friendPics.Count;
		if( numPics > 1 )
		{
			for( int index = 0; index < numPics; ++index )
			{
				DoFriendPicTween( index );
			}

			_friendPicsState = FriendPicsState.Tweening;
		}
	}

	/// <summary>
	/// Each picture moves by the difference between its two layout positions, in a direction set by
	/// the current state. Only index 0 carries the completion callback, so the state changes once
	/// per toggle; all pictures share the same tween time.
	/// </summary>
	void DoFriendPicTween( int index )
	{
		GameObject friendPic = _friendPics[ index ];
		float oldX = GetFriendPicOffsetX( index, FriendPicsState.Collapsed );
		float newX = GetFriendPicOffsetX( index, FriendPicsState.Expanded );

		float oldY = GetFriendPicOffsetY( index, FriendPicsState.Collapsed );
		float newY = GetFriendPicOffsetY( index, FriendPicsState.Expanded );

		bool collapsedThenExpanded = _friendPicsState == FriendPicsState.Collapsed;
		float changeX;
		float changeY;
		if( collapsedThenExpanded )
		{
			changeX = newX - oldX;
			changeY = newY - oldY;
		}
		else
		{
			// Cancels any pending automatic collapse, so a manual collapse is not followed by a
			// delayed toggle.
			CancelInvoke( "OnFriendPicClick" );

			changeX = oldX - newX;
			changeY = oldY - newY;
		}

		// do the move tween
		Hashtable args = new Hashtable();
		args.Add( "x", changeX );
		args.Add( "y", changeY );
		args.Add( "time", FriendPicTweenTime );
		if( index == 0 )
		{
			args.Add( "oncomplete", collapsedThenExpanded ? "OnFriendPicExpandTweenComplete" : "OnFriendPicCollapseTweenComplete" );
			args.Add( "oncompletetarget", gameObject );
		}
		iTween.MoveBy( friendPic, args );
	}

	/// <summary>
	/// After expanding, a collapse is scheduled timeToCollapseFriendIndicators seconds later
	/// through OnFriendPicClick.
	/// </summary>
	void OnFriendPicExpandTweenComplete()
	{
		_friendPicsState = FriendPicsState.Expanded;
		Invoke( "OnFriendPicClick", timeToCollapseFriendIndicators );
	}

	void OnFriendPicCollapseTweenComplete()
	{
		_friendPicsState = FriendPicsState.Collapsed;
	}
}
