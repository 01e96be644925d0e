using UnityEngine;

// The text of a tutorial dialog: each label shows the localized string of the matching string ID of the tutorial
// state; labels without an ID are hidden.
public class TutorialText : MonoBehaviour
{
    public UILabel[] labels;

    public void SetStringIDs(string[] stringIDs)
    {
        for (int i = 0; i < labels.Length; i++)
        {
            bool hasText = i < stringIDs.Length && !string.IsNullOrEmpty(stringIDs[i]);
            labels[i].gameObject.SetActive(hasText);
            if (hasText)
            {
                labels[i].text = SharedManagers.localizationManager.GetLocalizedString(stringIDs[i]);
            }
        }
    }
}
