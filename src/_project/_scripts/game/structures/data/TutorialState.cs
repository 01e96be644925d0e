using System;
using System.Collections.Generic;
using UnityEngine;

// Information for a particular stage in a tutorial
[Serializable]
public class TutorialState
{
    /// <summary>
    /// This keeps the previous state's dialog and arrow. While they exist, dialogPrefab and
    /// useArrow here create nothing new.
    /// </summary>
    public bool reuseObjectsFromPrevState;

    // Dialog parameters
    // Note: dialogPrefab can be left off by setting it to none to only dim the screen / show a spotlight
    public GameObject dialogPrefab;
    public Vector3 dialogPosition;
    public bool dialogHasNextButton;
    public bool dialogSupportsBackButton;

    // Arrow parameters
    public bool useArrow;
    public GameObject arrowPrefab;
    public Vector3 arrowPosition;
    public Vector3 arrowScale;
    public Vector3 arrowRotation;

    // Text box localized string IDs
    public string[] stringIDs;
    
    public List<GameObject> whitelistedObjects;
    /// <summary>
    /// Both lists are passed to the lightbox with ToArray, so they must be assigned, even if empty.
    /// </summary>
    public List<GameObject> blacklistedObjects;
}
