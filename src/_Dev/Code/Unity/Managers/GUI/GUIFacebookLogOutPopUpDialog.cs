/*
 * Asks whether to log out of Facebook. Yes opens the warning dialog prefab when one is set, and
 * every button then destroys this popup; only the yes and no buttons can send metrics.
 */
using UnityEngine;

public class GUIFacebookLogOutPopUpDialog : MonoBehaviour
{
	public GameObject warningDialogPrefab;

	// Use this for initialization
	void Start()
	{
	}
	
	// Update is called once per frame
	void Update()
	{

	}
	
	public void OnCloseButtonRelease()
	{
		GameObject.Destroy(gameObject);
	}

	public void OnYesButtonRelease()
	{
		if (warningDialogPrefab != null)
		{
			GameObject.Instantiate(warningDialogPrefab);
			MetricsManager.SendPELBERIXCustomEvents("2646", "SETTINGS", "FB_LOGOUT", "CONTINUE");
		}
		GameObject.Destroy(gameObject);
	}
	
	public void OnNoButtonRelease()
	{
		GameObject.Destroy(gameObject);
		MetricsManager.SendPELBERIXCustomEvents("2646", "SETTINGS", "FB_LOGOUT", "CANCEL");
	}
}
