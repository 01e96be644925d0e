/*
 * Draws and runs one crew gate on the level map, using a state read from CrewGateManager for the
 * level it unlocks. UpdateCrewGate fetches that state and UpdateVisualState applies it:
 * visibility, which gate sprite shows, whether the collider takes clicks, friend slots and the
 * stage background. A Ready to Complete change fades out the locked sprite instead of switching it
 * off. Friends' Facebook pictures fill the slots only while logged in and while the persisted crew
 * gate is this one and is not completed. Pan gestures are passed on to the background controller,
 * and a click is ignored while a pan is going on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TouchScript.Events;
using TouchScript.Gestures;

public class MetaMapCrewGate : MetaMapClickable
{
    public enum CrewGateState
    {
        Hidden,
        Locked,
        Ready,
        Complete,
        Invalid
    }

    public string requiredLevelName;
    public string unlockedLevelName;
    public bool isCrewGateFree;
    public string crewGateTitle;
    public string crewGateFlavorTextUpper;
    public string crewGateFlavorTextLower;

    public GameObject[] friendObjects;
    public GameObject[] friendProfilePics;

    public Texture bjornTexture;

    public GameObject lockedGateSprite;
    public GameObject unlockedGateSprite;
    
    public float fadeTweenDuration = 3.0f;
    
    private bool _destroyed;
    /// <summary>
    /// Number of friends a non-free gate needs; GetEmptyFriendSlotCount subtracts the stored friend
    /// IDs from it.
    /// </summary>
    private int _minRequiredCrewGateFriends = 3;
    /// <summary>
    /// Set and cleared by OnPan, read by ProcessClick.
    /// </summary>
    private bool _panning;
    
    private BoxCollider _collider;
    /// <summary>
    /// Zero means no fade is running; otherwise the Time.time at which the locked sprite fade
    /// began.
    /// </summary>
    private float _fadeTweenStartTime;

    /// <summary>
    /// Stays Locked until the first UpdateCrewGate call.
    /// </summary>
    private CrewGateState _state = CrewGateState.Locked;


    protected override void Awake()
    {
        _collider = GetComponent<BoxCollider>();

        PanGesture panGesture = GetComponent<PanGesture>();
        // Awake expects a PanGesture on the same GameObject.
        panGesture.StateChanged += OnPan;

        base.Awake();
    }

    private void Start()
    {
        SharedManagers.facebookManager.OnLoginChanged += RefreshFriendPics;
        // Subscribes first, then applies the current login state at once.
        RefreshFriendPics(SharedManagers.facebookManager.IsFBLoggedIn());
    }

    private void OnDestroy()
    {
        SharedManagers.facebookManager.OnLoginChanged -= RefreshFriendPics;
        // SetFriendPicTexture checks this and ignores picture callbacks that arrive once it is
        // set.
        _destroyed = true;
    }

    protected override tk2dUIItem GetUIItem()
    {
        return GetComponent<tk2dUIItem>();
    }

    private void OnPan(object sender, GestureStateChangeEventArgs e)
    {
        // always relay the pan event to the background controller, he needs to know about it
        MetaMapManager.instance.backgroundController.OnPanStateChanged( sender, e );
        
        PanGesture gesture = (PanGesture) sender;
        // began panning...
        if (e.State == PanGesture.GestureState.Changed && gesture.ActiveTouches.Count >= 1) 
        {
            _panning = true;
        }
        
        // ...stopped panning
        else if (e.State == PanGesture.GestureState.Ended) {
            _panning = false;
        }
    }

    public override void ProcessClick()
    {
        // A tap that ends a drag is dropped, so panning the map does not open the dialog.
        if( _panning ) {
            return;
        }

        string location = "MAP_NODE";
        MetricsManager.SendPELBERIXCustomEvents("2646", location, 
            string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, false);
        
        CrewGateManager.instance.ShowCrewGateDialog(unlockedLevelName, crewGateTitle, crewGateFlavorTextUpper, crewGateFlavorTextLower);
    }

    public int GetEmptyFriendSlotCount()
    {
        // Only a Ready gate has empty slots. A free gate reports one; otherwise, with two IDs
        // stored, 3 - 2 = 1.
        if (_state == CrewGateState.Ready)
        {
            if (isCrewGateFree)
            {
                return 1;
            }
            return _minRequiredCrewGateFriends - PersistedDataManager.instance.GetCrewGateFacebookIDs().Count;
        }

        return 0;
    }

    public void UpdateCrewGate()
    {
        // The old state is kept so UpdateSprites can spot a Ready to Complete change.
        CrewGateState prevState = _state;
        _state = CrewGateManager.instance.GetCrewGateState(unlockedLevelName);
        UpdateVisualState(prevState);
    }


    //Private functions

    private void UpdateVisualState(CrewGateState prevState)
    {
        // Hidden turns off the whole GameObject, though the steps below still run.
        gameObject.SetActive(_state != CrewGateState.Hidden);
        // Only a Ready gate takes clicks.
        _collider.enabled = (_state == CrewGateState.Ready);

        //Set friend objects
        SetFriendObjectsActive(_state == CrewGateState.Ready);

        //Set which sprite to show
        UpdateSprites(prevState);

        MetaMapManager.instance.UpdateStageBackground(unlockedLevelName, _state == CrewGateState.Complete);

        //If ready, make sure FB pics are present
        if (_state == CrewGateState.Ready)
        {
            // RefreshFriendPics otherwise runs only at Start and on login changes, so a gate
            // reaching Ready refreshes here.
            RefreshFriendPics(SharedManagers.facebookManager.IsFBLoggedIn());
        }
    }

    private void UpdateSprites(CrewGateState prevState)
    {
        // While a fade is running the locked sprite is left alone. With a 3 s duration and a fade
        // started at 10, a call at 12 changes nothing, and a call at 13.5 resets the timer so the
        // next call takes the last branch.
        if( _fadeTweenStartTime > 0.0f ) {//we're fading the sprite already
            if( Time.time - _fadeTweenStartTime >= fadeTweenDuration ) {
                _fadeTweenStartTime = 0.0f;
            }  
        }
        else if( prevState == CrewGateState.Ready && _state == CrewGateState.Complete ) {
            // Each tk2dSprite under the locked sprite is faded over fadeTweenDuration instead of
            // being deactivated.
            tk2dSprite[] sprites = lockedGateSprite.GetComponentsInChildren<tk2dSprite>();
            for (int i = 0, count = sprites.Length; i < count; i++)
            {
                EffectManager.FadeSprite(sprites[i], fadeTweenDuration, false, iTween.EaseType.easeInOutSine);
            }
            _fadeTweenStartTime = Time.time;
        }
        else {
            lockedGateSprite.SetActive(_state == CrewGateState.Locked || _state == CrewGateState.Ready);
        }

        unlockedGateSprite.SetActive(_state == CrewGateState.Ready);
    }

    void SetFriendObjectsActive (bool active)
    {
        for (int i = 0, count = friendObjects.Length; i < count; i++)
        {
            friendObjects[i].SetActive(active);
        }
    }

    private void RefreshFriendPics(bool isFBLoggedIn)
    {
        // Pictures show only when logged in, this gate is the persisted one and it is not
        // completed.
        if (isFBLoggedIn && PersistedDataManager.instance.GetCrewGateName() == unlockedLevelName && !PersistedDataManager.instance.IsCrewGateCompleted())
        {
            SetFBFriendPics();
        }
        else
        {
            HideFBFriendPics();
        }
    }

    void SetFBFriendPics()
    {
        FacebookManager fbManager = SharedManagers.facebookManager;
        List<string> friendIDs = PersistedDataManager.instance.GetCrewGateFacebookIDs();
        int count = friendProfilePics.Length;
        // With 3 slots and 2 IDs, slots 0 and 1 load pictures and slot 2 is hidden; with 5 IDs
        // only the first 3 load.
        int filledSlots = Math.Min(friendProfilePics.Length, friendIDs.Count);

        for (int i = 0; i < filledSlots; i++)
        {
            friendProfilePics[i].SetActive(true);
            string friendID = friendIDs[i];
            // SetFriendPicTexture later places the texture by the ID's position in the list.
            fbManager.LoadFriendPicture(friendID, SetFriendPicTexture);
        }

        for (int i = filledSlots; i < count; i++)
        {
            friendProfilePics[i].SetActive(false);
        }
    }

    private void HideFBFriendPics()
    {
        for (int i = 0, count = friendProfilePics.Length; i < count; i++)
        {
            friendProfilePics[i].SetActive(false);
        }
    }

    private void SetFriendPicTexture(string fbid, Texture texture)
    {
        if (_destroyed)
        {
            return;
        }

        // The IDs are read again when the picture arrives; an ID that is missing or lies past the
        // last slot is ignored.
        List<string> friendIDs = PersistedDataManager.instance.GetCrewGateFacebookIDs();
        
        int picIndex = friendIDs.IndexOf(fbid);
        if (picIndex > -1 && picIndex < friendProfilePics.Length)
        {
            friendProfilePics[picIndex].renderer.material.mainTexture = texture;
        }
    }
}
