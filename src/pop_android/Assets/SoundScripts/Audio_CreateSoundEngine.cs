using System;
using UnityEngine;

public class Audio_CreateSoundEngine : MonoBehaviour
{
	//This object contains the SoundManager and MixManager Code
	//It should be persistent across all levels, so that we can play event back buses on scene loads
	public GameObject SoundEnginePrefab;
	
	void Awake()
	{
		GameObject obj = GameObject.FindGameObjectWithTag("SoundEngine");
		
		// A later scene finds the existing object by its tag and skips creating another. This
		// relies on the prefab carrying the SoundEngine tag.
		if(obj == null)
		{
			UnityEngine.Object.Instantiate(SoundEnginePrefab);
		}
	}	
}
