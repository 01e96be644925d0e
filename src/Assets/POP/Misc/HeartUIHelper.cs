/*
 * Shows either the regular heart UI or the master heart UI, depending on whether unlimited lives
 * are active, checking once at start and again on each crew gate update.
 */
using UnityEngine;

public class HeartUIHelper : MonoBehaviour {
	public GameObject heartUI;
	public GameObject masterHeartUI;
	
	private void Start() {
		UpdateHeartUI();

        if (MetaMapManager.IsInitialized()) {
            MetaMapManager.instance.OnCrewGateUpdated += UpdateHeartUI;
        }
    }
	
	private void UpdateHeartUI() {
		if(PersistedDataManager.instance.GetUnlimitedLivesActive()) {
			heartUI.SetActive(false);
			masterHeartUI.SetActive(true);
		} else {
			heartUI.SetActive(true);
			masterHeartUI.SetActive(false);
		}
	}
}
