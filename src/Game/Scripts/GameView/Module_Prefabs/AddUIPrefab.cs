/*
 * Instantiates a prefab at Start only when the current scene and the player's coin preference
 * match its flags, then parents it and places it at the set world or local position.
 */
using UnityEngine;

public class AddUIPrefab : MonoBehaviour {

    public GameObject prefabToAdd;
    public GameObject parentObject;
    public bool positionIsLocal;
    public Vector3 position;
    public bool coinUsersOnly;
    public bool nonCoinUsersOnly;
    public bool metaMapOnly;
    public bool nonMetaMapOnly;

	// Use this for initialization
	void Start () {
        // Don't create if prefs don't match
        bool preferCoins = SharedManagers.transactionDecider.PreferCoins();
        bool metaMapInitialized = MetaMapManager.IsInitialized();
        // The scene check runs first and returns early.
        if ((metaMapOnly && !metaMapInitialized) || (nonMetaMapOnly && metaMapInitialized))
            return;
        
        // If neither coin flag is set, any player qualifies. If both are set, one of the first two
        // cases always holds, so the prefab is always created.
        if ((coinUsersOnly && preferCoins) || 
            (nonCoinUsersOnly && !preferCoins) ||
            (!coinUsersOnly && !nonCoinUsersOnly))
        {
            CreateAndPositionPrefab();
        }
	}

    private void CreateAndPositionPrefab()
    {
        GameObject newPrefab = (GameObject)GameObject.Instantiate(prefabToAdd);
        if (parentObject != null)
        {
            // Assigning the parent keeps the world position, so the next step sets the position
            // that applies.
            newPrefab.transform.parent = parentObject.transform;
        }

        if (positionIsLocal)
        {
            newPrefab.transform.localPosition = position;
        }
        else
        {
            newPrefab.transform.position = position;
        }
    }
}
