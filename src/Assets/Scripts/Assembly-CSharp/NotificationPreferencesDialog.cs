/*
 * Keeps a toggle in step with the "Get full lives notifications" preference, saving each change
 * and asking LifeManager to update its local notification.
 */
using UnityEngine;

public class NotificationPreferencesDialog : MonoBehaviour 
{
	public UIToggle livesCheckbox;

	void Start()
	{
		livesCheckbox.value = Preferences.GetPreference("Get full lives notifications");
	}
	
	public void OnLivesToggle()
	{
		Preferences.SetPreference("Get full lives notifications", livesCheckbox.value);
		LifeManager.instance.UpdateLocalNotification();
	}
	
	public void OnCloseButtonRelease()
	{
		Destroy(gameObject);
	}
}
