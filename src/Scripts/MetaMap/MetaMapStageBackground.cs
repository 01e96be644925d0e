using UnityEngine;

/// <summary>
/// The background art of one stage of the meta map (on objects tagged "meta_map_background"), keyed by the
/// stage's first level. It shows the unlocked art once the crew gate before that level is complete.
/// </summary>
public class MetaMapStageBackground : MonoBehaviour
{
    public string firstLevelSceneName;
    public GameObject lockedBackground;
    public GameObject unlockedBackground;

    public void SetIsUnlocked(bool isUnlocked)
    {
        lockedBackground.SetActive(!isUnlocked);
        unlockedBackground.SetActive(isUnlocked);
    }
}
