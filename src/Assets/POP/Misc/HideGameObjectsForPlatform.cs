/*
 * Deactivates every listed object once at start when the app runs on the configured platform.
 */
using UnityEngine;
using System.Collections.Generic;
public class HideGameObjectsForPlatform : MonoBehaviour {
	
	public List<GameObject> objectsToHide;
	public RuntimePlatform platform;
	
	void Start () {
		if(platform == Application.platform) {
			int count = objectsToHide.Count;
			for(int i = 0; i < count; i++) {
				objectsToHide[i].SetActive(false);
			}
		}
	}
}
