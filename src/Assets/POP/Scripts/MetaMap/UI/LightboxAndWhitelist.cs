/*
 * Dims the screen with a black translucent background and keeps chosen objects usable above it.
 * CreateLightbox instantiates the background, raises whitelisted objects over it and disables the
 * box colliders of blacklisted objects, caching what it changed. ClearLightbox undoes each change
 * from those caches and destroys the background. The two calls must be paired, since restoring
 * depends on caches filled during creation, and ClearLightbox does nothing when no background
 * exists.
 */
using UnityEngine;

public class LightboxAndWhitelist : MonoBehaviour
{
	public GameObject backgroundPrefab;
    public int defaultDepth;
	public bool useNGUI;
	public float alpha = 0.7f;

	private GameObject[]  _blacklistedObjects;
	private GameObject[]  _whitelistedObjects;
    private GameObject    _background;
	private Vector3[] _originalPositions;
    private UIWidget[]    _cachedWidgets;
    private bool[]        _cachedColliderValues; 
   
	public void CreateLightbox(GameObject[] whitelistedObjects, GameObject[] blacklistedObjects)
	{
       	_whitelistedObjects = whitelistedObjects;
        _blacklistedObjects = blacklistedObjects;

        // The background prefab must hold both a UI2DSprite and a tk2dSprite child: both are
        // looked up, and the one not in use is deactivated.
        _background = (GameObject)Instantiate(backgroundPrefab);
        UI2DSprite ngui = _background.GetComponentInChildren<UI2DSprite>();
        tk2dSprite tk2dsprite = _background.GetComponentInChildren<tk2dSprite>();

        if (useNGUI)
        {
			ngui.depth = defaultDepth;
            tk2dsprite.gameObject.SetActive(false);
            ngui.color = new Color(0, 0, 0, alpha);
        }
        else
        {
            ngui.gameObject.SetActive(false);
			tk2dsprite.color = new Color(0, 0, 0, alpha);
        }

        WhitelistObjects();
        BlacklistObjects();
	}

	public void ClearLightbox()
	{
		if (_background == null)
		{
			return;
		}

        RemoveWhitelist();
        RemoveBlacklist();
        _whitelistedObjects = null;
		Destroy(_background);
		_background = null;
	}

    private void WhitelistObjects()
    {
        int whiteCount          = _whitelistedObjects.Length;
        // In tk2d mode each whitelisted object moves to one less than the background's local z,
        // e.g. a background at 5 puts them at 4; original positions are saved per index.
        float newZ              = _background.transform.localPosition.z - 1;
		_originalPositions 		= new Vector3[whiteCount];
  
        for (int i = 0; i < whiteCount; ++i)
        {
            GameObject gameObject = _whitelistedObjects[i];

            if (useNGUI)
            {
                // Includes inactive children, so hidden widgets are raised too and restored later.
                UIWidget[] widgets  = gameObject.GetComponentsInChildren<UIWidget>(true);
                
                if (widgets != null)
                {
                    if (_cachedWidgets != null)
                    {
                        UIWidget[] tempWidgets = (UIWidget[])_cachedWidgets.Clone();
                        // Grows the cache across objects: this object's widgets fill the front,
                        // and earlier cached widgets follow them.
                        _cachedWidgets = new UIWidget[tempWidgets.Length + widgets.Length];

                        tempWidgets.CopyTo(_cachedWidgets, widgets.Length);              
                    }
                    else 
                    {
                        _cachedWidgets = new UIWidget[widgets.Length];
                    }
                    
                    widgets.CopyTo(_cachedWidgets, 0);
                    
                    int widgetCount = widgets.Length;
                    for (int id = 0; id < widgetCount; ++id)
                    {
                        // Raises each widget by the background's depth; RemoveWhitelist subtracts
                        // the same amount from every cached widget.
                        widgets[id].depth = widgets[id].depth + defaultDepth;
                    }
                }
            }
            else
            {
				Vector3 newPos = gameObject.transform.localPosition;
				_originalPositions[i] = newPos;
                newPos.z               = newZ;
                gameObject.transform.localPosition = newPos;
            }
        }
    }

    private void BlacklistObjects()
    {
        int blackCount      = _blacklistedObjects.Length;
        _cachedColliderValues  = new bool[blackCount];

        for (int i = 0; i < blackCount; ++i)
        {
            // Every blacklisted object needs a BoxCollider; its previous enabled state is kept by
            // index, so RemoveBlacklist restores it instead of simply re-enabling it.
            BoxCollider collider        = _blacklistedObjects[i].GetComponent<BoxCollider>();
            _cachedColliderValues[i]    = collider.enabled;
            collider.enabled            = false;
        }
    }

    private void RemoveWhitelist()
    {
        if (useNGUI)
        {
            int count = _cachedWidgets.Length;

            for (int i = 0; i < count; ++i)
            {
                _cachedWidgets[i].depth = _cachedWidgets[i].depth - defaultDepth;
            }
        }
        else
        {
            int count = _whitelistedObjects.Length;
            
			for (int i = 0; i < count; ++i)
			{
				_whitelistedObjects[i].transform.localPosition = _originalPositions[i];
			}
        }

		_originalPositions = null;
        _cachedWidgets = null;
    }

    private void RemoveBlacklist()
    {
        int count = _blacklistedObjects.Length;
        
        for (int i = 0; i < count; ++i)
        {
            BoxCollider collider    = _blacklistedObjects[i].GetComponent<BoxCollider>();
            collider.enabled        = _cachedColliderValues[i];
        }

        _cachedColliderValues = null;
    }
}
