/*
 * Wraps one bucket back label. The first Activate shows its blast child, pops the label up with an
 * elastic tween, plays a sound and notifies style shots; later calls do nothing.
 */
using System.Collections;
using UnityEngine;

public class BonusBucketBack
{
    private GameObject _backObject;
    private GameObject _blastObject;
    private bool _activated = false;
    
    public BonusBucketBack(GameObject backObject)
    {
        _backObject = backObject;
        // The first child is used as the blast visual and starts hidden, so the back object needs
        // at least one child.
        _blastObject = _backObject.transform.GetChild(0).gameObject;
        _blastObject.SetActive(false);
    }
    
    public void Activate()
    {
        // The one-shot flag stops repeated bumper hits from replaying the popup and the
        // notification.
        if(_activated == true)
        {
            return;
        }

        _activated = true;

        _blastObject.SetActive(true);
		
        BonusBuckets bonusBuckets = Managers.objectRegistry.bonusBuckets;
		
        Hashtable parms = new Hashtable();
        parms.Add("y", bonusBuckets.blastPopupAmount);
        parms.Add("time", bonusBuckets.blastPopupTime);
        parms.Add("easetype", iTween.EaseType.easeOutElastic);
        iTween.MoveBy(_backObject, parms);
		
        Managers.soundManager.PlayBLASTLetterPopup(_backObject.gameObject);

        Managers.styleShotsManager.NotifyBonusBucketBlastHit();
    }
}
