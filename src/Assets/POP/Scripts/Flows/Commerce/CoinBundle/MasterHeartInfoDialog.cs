/*
 * Explains the master heart in a dialog that blocks map input while open. Its body is a localized
 * string filled with either the remaining level count or the expiration level, plus an optional
 * master name. A caller that invokes AdjustLevelString right after instantiating gets crew gate
 * values, because Start runs later and then skips the default fill. SetBodyTextID re-renders with
 * whatever state is stored, and closing unblocks input, runs the optional callback and destroys
 * the dialog.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class MasterHeartInfoDialog : MonoBehaviour
{
    public UILabel bodyText;
    public string bodyTextStringID;
    public bool useRelativeLevel;

    public Action onCloseCallback;

    private bool _atCrewGate;
    private string _masterNameID;

    private void Start()
    {
        if (!_atCrewGate)
        {
            Initialize(false, string.Empty);
        }
        MetaMapManager.instance.uiController.BlockInput(true);
    }

    private void Initialize(bool atCrewgate, string masterNameID)
    {
        LocalizationManager localizationManager = SharedManagers.localizationManager;
        string replaceStringID;
        int level;
        // useRelativeLevel picks the {COUNT} placeholder for remaining levels; otherwise
        // {LEVEL_NUMBER} receives the absolute expiration level.
        if(useRelativeLevel) {
            replaceStringID = "{COUNT}";
            level = LifeManager.instance.GetMasterHeartRemainingLevelCount(atCrewgate);
        } else {
            replaceStringID = "{LEVEL_NUMBER}";
            level = LifeManager.instance.GetMasterHeartExpirationLevel(atCrewgate);
		}
		Dictionary<string, string> replacements = new Dictionary<string, string>();
        replacements.Add(replaceStringID, level.ToString());
        if(!string.IsNullOrEmpty(masterNameID))
        {
			replacements.Add("{MASTER}", localizationManager.GetLocalizedString(masterNameID));
        }
        bodyText.text = localizationManager.GetLocalizedString(bodyTextStringID, replacements);
    }

    public void AdjustLevelString(string masterNameID)
    {
        _atCrewGate = true;
        _masterNameID = masterNameID;
        Initialize(true, masterNameID);
    }

    public void SetBodyTextID(string textID)
    {
        bodyTextStringID = textID;
        Initialize(_atCrewGate, _masterNameID);
    }

    public void OnButtonClick()
    {
        MetaMapManager.instance.uiController.BlockInput(false);
        if (onCloseCallback != null)
        {
            onCloseCallback();
        }
        Destroy(gameObject);
    }
}
