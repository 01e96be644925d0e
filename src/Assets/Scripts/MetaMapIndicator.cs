/*
 * Shows the "you" text on the player's map marker until the player's Facebook picture is loaded,
 * then shows the picture in its place. The texture is static, so all instances share it, while
 * each instance remembers the FBID it last applied.
 */
using UnityEngine;

public class MetaMapIndicator : MonoBehaviour {
    public GameObject profilePicPlaceholder;
    public GameObject youText;
    
    static Texture _profilePicTexture = null;
    private string _fbid;

    private void Start()
    {
        youText.SetActive(true);
        profilePicPlaceholder.SetActive(false);

        FacebookManager fbManager = SharedManagers.facebookManager;
        fbManager.OnLoginChanged += OnFBLoginChanged;
        if (fbManager.IsFBLoggedIn())
        {
            OnFBLoginChanged(true);
        }
    }

    private void OnDestroy()
    {
        SharedManagers.facebookManager.OnLoginChanged -= OnFBLoginChanged;
    }

    private void OnFBLoginChanged(bool isLoggedIn)
    {
        if (isLoggedIn)
        {
            FacebookManager fbManager = SharedManagers.facebookManager;
            string selfFBID = fbManager.GetFBID();
            // Loads the picture when nothing is cached or the logged-in FBID differs from the one
            // this instance last applied.
            if (_profilePicTexture == null || selfFBID != _fbid)
            {
                fbManager.LoadSelfPicture(OnProfilePictureAvailable);
            }
            else
            {
                OnProfilePictureAvailable(selfFBID, _profilePicTexture);
            }
        }
    }

    private void OnProfilePictureAvailable(string fbid, Texture texture)
    {
        // Returns early when this instance already shows a texture for this FBID.
        if (_profilePicTexture != null && fbid == _fbid)
        {
            return;
        }

        _fbid = fbid;
        _profilePicTexture = texture;
        profilePicPlaceholder.renderer.material.mainTexture = texture;

        profilePicPlaceholder.SetActive(true);
        youText.SetActive(false);
    }
}
