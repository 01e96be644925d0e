/*
 * Opens url as soon as this component's Awake runs.
 */
using UnityEngine;

public class GotoWebsiteOnActivate : MonoBehaviour
{
	public string url;

	public void Awake()
	{
		Application.OpenURL(url);
	}
}
