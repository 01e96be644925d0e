using System;
using UnityEngine;

public class PlatformDecider
{
	public PlatformDecider ()
	{
	}

	public IPlatform Decide()
	{
#if !UNITY_EDITOR
		return new AndroidPlatform();
#else
	        try {
			return new WindowsPlatform();
		} catch (Exception e) {
			Debug.Log (e.ToString ());
		}
		return null;
#endif
	}
}
