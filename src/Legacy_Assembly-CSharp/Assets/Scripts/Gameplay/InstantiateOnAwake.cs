using UnityEngine;

/// <summary>
/// Instantiates the assigned prefab and makes the object a child of whatever this script is attached to.
/// </summary>
public class InstantiateOnAwake : MonoBehaviour {
	public GameObject prefabToInstantiate;
	public Transform transformPlaceholder;
	public GameObject instance;

	// Use this for initialization
	void Awake () {
		// use this gameObject's transform if the placeholder wasn't provided.
		Transform instance_transform = (transformPlaceholder == null) ? gameObject.transform : transformPlaceholder;
		// Spawned at the placeholder's world pose, then parented, keeping that pose.
		// SetActive(true) runs even if the prefab is saved inactive.
		instance = (GameObject) Instantiate(prefabToInstantiate, 
		                                    instance_transform.position,
		                                    instance_transform.rotation);
		instance.transform.parent = this.transform;
		instance.SetActive(true);
	}
}
