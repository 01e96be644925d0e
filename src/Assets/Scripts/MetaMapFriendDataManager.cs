/*
 * Places friends' profile pictures on the map nodes of the levels they have reached. When logged
 * in it asks PersistedFriendDataManager for friend data, and OnFriendDataAvailable finds each
 * friend's furthest node, creates an indicator there, records the friend by FBID and requests the
 * picture. OnFriendPictureAvailable puts the texture on the waiting indicator and stores it as the
 * friend's picture. Logging out removes and destroys every stored picture.
 */
using System.Collections.Generic;
using UnityEngine;

public class MetaMapFriendDataManager : MonoBehaviour 
{
    private bool _destroyed;
    /// <summary>
    /// Indicators that are created but still wait for their picture, keyed by FBID; an entry is
    /// removed once the picture arrives.
    /// </summary>
    private readonly Dictionary<string, GameObject> _pendingFriendIndicators = new Dictionary<string, GameObject>();
    /// <summary>
    /// One entry per friend FBID; new data for a friend replaces the old entry.
    /// </summary>
    private readonly Dictionary<string, MetaMapFriendData> _friendDataMap = new Dictionary<string, MetaMapFriendData>();

    private void Awake()
    {
        SharedManagers.facebookManager.OnLoginChanged += OnFacebookLoginChanged;
        PersistedFriendDataManager.instance.OnFriendPublicDataAvailable += OnFriendDataAvailable;

        LoadFriendProgressData();    
    }

    private void OnDestroy()
    {
        _destroyed = true;
        SharedManagers.facebookManager.OnLoginChanged -= OnFacebookLoginChanged;
        PersistedFriendDataManager.instance.OnFriendPublicDataAvailable -= OnFriendDataAvailable;
    }

    private void OnFacebookLoginChanged(bool isLoggedIn)
    {
        if (isLoggedIn)
        {
            LoadFriendProgressData();   
        }
        else
        {
            ClearFriendProgressData();
        }
    }

    private void LoadFriendProgressData()
    {
        if (FB.IsLoggedIn)
        {
            // Only sends the request; results come back through OnFriendDataAvailable, subscribed
            // in Awake.
            PersistedFriendDataManager.instance.GetFriendPublicData();           
        }
    }

    private void OnFriendDataAvailable(IDictionary<string, PublicPersistedData> friendDataSet)
    {
        string localFBID = SharedManagers.facebookManager.GetFBID();
        LevelManager levelMgr = SharedManagers.levelManager;
        FacebookManager fbMgr = SharedManagers.facebookManager;
        
        MetaMapManager mapMgr = MetaMapManager.instance;

        foreach (PublicPersistedData data in friendDataSet.Values)
        {
            // Skips empty IDs, the local player and friends with no level played.
            if (!string.IsNullOrEmpty(data.playerFBID) && data.playerFBID != localFBID && data.maxLevelPlayed > 0)
            {
                MetaMapNode mapNode = null;
                // Walks back from the friend's max level, capped at the level count, to the
                // highest level that has a node. With maxLevelPlayed 12 and 10 levels it starts at
                // index 9; if no level has a node the friend is skipped.
                for (int i = Mathf.Min(data.maxLevelPlayed, levelMgr.levelNames.Count) - 1; i >= 0; --i)
                {
                    string levelName = levelMgr.levelNames[i].sceneName;
                    mapNode = mapMgr.GetNodeForLevel(levelName);
                    if (mapNode != null)
                    {
                        break;
                    }
                }

                if (mapNode != null)
                {
                    MetaMapFriendData oldFriendData = null;
                    // The earlier entry's picture is removed and destroyed first, so a friend
                    // shows on only one node.
                    if (_friendDataMap.TryGetValue( data.playerFBID, out oldFriendData ))
                    {
                        CleanupFriendData( oldFriendData );
                        _friendDataMap.Remove( data.playerFBID );
                    }

                    MetaMapFriendData friendData = new MetaMapFriendData();
                    friendData.fbid = data.playerFBID;
                    friendData.mapNode = mapNode;
                    _friendDataMap.Add( data.playerFBID, friendData );            
                
                    GameObject friendIndicator = mapNode.CreateFriendIndicator();
                    // If no indicator is created, no picture is requested and friendPic stays
                    // null.
                    if (friendIndicator != null)
                    {
                        _pendingFriendIndicators[friendData.fbid] = friendIndicator;
                        fbMgr.LoadFriendPicture( data.playerFBID, OnFriendPictureAvailable );
                    }
                }
            }
        }
    }

    private void OnFriendPictureAvailable(string fbid, Texture texture)
    {
        if (_destroyed)
        {
            return;
        }

        MetaMapFriendData friendData = null;
        // Returns when the friend's entry has been removed, for example after logout cleared the
        // map.
        if (!_friendDataMap.TryGetValue(fbid, out friendData))
        {
            //Data must have gone out of scope
            return;    
        }
        
        GameObject friendIndicatorObject = _pendingFriendIndicators[fbid];
        MetaMapFriendIndicator friendIndicator = friendIndicatorObject.GetComponent<MetaMapFriendIndicator>();
        friendIndicator.SetTexture( texture );
        // Stored so CleanupFriendData can remove it later.
        friendData.friendPic = friendIndicatorObject;
        _pendingFriendIndicators.Remove( fbid );
    }

    private void ClearFriendProgressData()
    {
        foreach (MetaMapFriendData metaMapFriendData in _friendDataMap.Values)
        {
            CleanupFriendData(metaMapFriendData);
        }

        _friendDataMap.Clear();
    }

    private void CleanupFriendData( MetaMapFriendData friendData )
    {
        // friendPic is set only after the picture arrives, so entries without it are skipped.
        if (friendData.friendPic != null)
        {
            friendData.mapNode.RemoveFriendPic(friendData.friendPic);
            Destroy(friendData.friendPic);
        }       
    }
}

/// <summary>
/// Per-friend record: the node the friend is shown on and the picture object placed there.
/// </summary>
public class MetaMapFriendData
{
    public string fbid;
    public MetaMapNode mapNode;
    public GameObject friendPic;
}
