/*
 * Shows the level at which the master heart expires by filling {LEVEL_NUMBER} in a localized
 * string, and opens the master heart info dialog on help.
 */
using UnityEngine;
using System.Collections.Generic;

public class MasterHeartHUD : MonoBehaviour
{
    public string expireLevelTextID;
    public UILabel expireLevelText;

	private void Start(){
        Dictionary<string, string> replacements = new Dictionary<string, string>();
		replacements.Add("{LEVEL_NUMBER}", LifeManager.instance.GetMasterHeartExpirationLevel(true).ToString());
		expireLevelText.text = SharedManagers.localizationManager.GetLocalizedString(expireLevelTextID, replacements);
    }

    public void OnHelpButtonClicked() {
        MetaMapManager.instance.uiController.ShowMasterHeartInfoDialog();
    }
}
