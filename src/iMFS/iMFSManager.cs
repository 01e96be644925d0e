/*
 * Fetches an ordered list of the player's friend IDs from a remote service and hands it to
 * callers. When facebookManager reports friend data, the friend IDs are posted as JSON to the live
 * or stage endpoint. The success callback replaces the cached list and raises
 * OnSortedFriendIDsAvailable, while the error callback empties the cache. A login change also
 * empties it. _requestingDataFromServer is true only between a post and its callback.
 */
using UnityEngine;
using System.Collections.Generic;
using Endure;
using System;
using Endure.Unity;

public class iMFSManager : MonoBehaviour
{
    public const string iMFSServerURL_Stage = "http://stage.game-server.example:8080/iMFS/";
    public const string iMFSServerURL_Live = "https://live.game-server.example/iMFS/";
    
    /// <summary>
    /// Raised after every successful response, even when the list was just emptied because the
    /// player logged out; it is not raised on error.
    /// </summary>
    public event Action OnSortedFriendIDsAvailable;
    
    // private variables
    bool _requestingDataFromServer;
    /// <summary>
    /// IDs are kept in the order the server returned them.
    /// </summary>
    List<string> _sortedFriendIDs = new List<string>();

    #region Mono Behaviour Functions
    
    void Awake()
    {
        SharedManagers.facebookManager.OnLoginChanged += OnFBLoginChanged;        
        SharedManagers.facebookManager.OnFriendsDataAvailable += OnFBFriendsDataAvailable;
    }
    
    #endregion

    #region Client Callback
    void OnFBLoginChanged(bool isLoggedIn)
    {
        // Drops the previous account's IDs; a new list only arrives after the next friend-data
        // callback.
        _sortedFriendIDs.Clear();        
    }

    void OnFBFriendsDataAvailable()
    {        
        string[] friendIds = SharedManagers.facebookManager.GetFBAllFriendsIds();
        // With no friends no request is sent, and the cached list is left unchanged.
        if(friendIds == null || friendIds.Length == 0)
        {
            _requestingDataFromServer = false;
            return;
        }

        _requestingDataFromServer = true;

        iMFSServerExecutable serverExe = new iMFSServerExecutable();
        serverExe.accounts      = friendIds;       
        string json             = Json.Serialize(ObjectParser.toJsonDictionary(serverExe));
		// Only the live environment gets the live URL; every other environment value falls back to
		// stage.
		string severURL			= Platform.GetServerEnv() == EPlatform_Server_Environment.Server_Environment_Live ? iMFSServerURL_Live : iMFSServerURL_Stage;
		
		UnityHttpStringPoster.GetInstance().UploadString(severURL, json, OnServerResponse, OnServerError);
    }
    #endregion
    
    #region Server Callback
    void OnServerError(string error)
    {
        _requestingDataFromServer = false;     
        _sortedFriendIDs.Clear();
        
        PDebug.Log("Error getting iMFS data: " + error);
    }
    
    void OnServerResponse(string response)
    {
        _requestingDataFromServer = false;
        
        // Login is checked again because it can change while the request is in flight; a response
        // that arrives after logout empties the list instead of filling it.
        if(SharedManagers.facebookManager.IsFBLoggedIn())
        {
            List<object> sortedFbIDsFromServer = Json.Deserialize(response) as List<object>;
            // A response that isn't a JSON array leaves the old list in place, but the event below
            // still fires.
            if(sortedFbIDsFromServer != null)
            {
                _sortedFriendIDs.Clear();
                
                int count = sortedFbIDsFromServer.Count;
                for(int i = 0; i < count; ++i)
                {
                    _sortedFriendIDs.Add(sortedFbIDsFromServer[i].ToString());
                }
            }    
        }
        else
        {
            _sortedFriendIDs.Clear();            
        }
        
        if (OnSortedFriendIDsAvailable != null)
        {
            OnSortedFriendIDsAvailable();
        }
    }
    #endregion
    
    #region Public Control API
    /// <summary>
    /// A limit of zero or less means all IDs. With 5 cached, a limit of 3 returns the first 3 and a
    /// limit of 10 returns all 5. The result is a new list, so callers can't alter the cache. It is
    /// null when logged out and empty before any response.
    /// </summary>
    public List<string> GetSortedFriendIDs(int friendCountLimit = 0)
    {
        if(!SharedManagers.facebookManager.IsFBLoggedIn())
        {
            return null;
        }

        int count = _sortedFriendIDs.Count;
        if (friendCountLimit <= 0)
        {
            friendCountLimit = count;
        }   

        List<string> resultFBIDs = new List<string>(friendCountLimit);
        for(int i = 0; i < count && i < friendCountLimit; ++i)
        {
            resultFBIDs.Add(_sortedFriendIDs[i]);
        }
            
        return resultFBIDs;
    }
    
    public bool IsRequestingDataFromServer()
    {
        return _requestingDataFromServer;
    }
    #endregion

}
