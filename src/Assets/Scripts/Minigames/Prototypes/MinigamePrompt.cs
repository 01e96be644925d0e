/*
 * Shows the prompt text of the current master power. It stays hidden from Start until Activate is
 * called, which fills and commits the text and then tweens the prompt to local y 0 with an elastic
 * ease.
 */
using UnityEngine;

public class MinigamePrompt : MonoBehaviour 
{
    public float slideInTime;
    public tk2dTextMesh minigameText;
    void Start()
    {
        gameObject.SetActive(false);
    }

    public void Activate()
    {
        gameObject.SetActive(true);
        minigameText.text = Managers.masterPowersManager.currentMasterPower.promptString;
        // The text is committed so the mesh shows the new string.
        minigameText.Commit();
        DoSlideIn();
    }

    void DoSlideIn()
    {
        iTween.MoveTo(gameObject, iTween.Hash("y", 0f, "islocal", true,
                                              "time", slideInTime, "easetype", iTween.EaseType.easeOutElastic));
    }
}
