using UnityEngine;

/// <summary>
/// Ball returned prompt.
/// 
/// The animated floating prompt for rescuing a stuck ball.
/// </summary>
public class BallReturnedPrompt : MonoBehaviour {

	private const string LocalizationKey = "BallReturnedPrompt";

    public GameObject splashPrefab;
    public float tweenTime;


    public void Activate(Vector3 position)
    {
        GameObject splashGO = Managers.effectManager.DisplayFeedbackImage(splashPrefab, position, tweenTime);

        // The splash must have a tk2dTextMesh in a child; the localized text is set after spawning
        // and then committed.
        tk2dTextMesh textmesh = splashGO.GetComponentInChildren<tk2dTextMesh>();

		textmesh.text = SharedManagers.localizationManager.GetLocalizedString(LocalizationKey);
        textmesh.Commit();
    }
}
