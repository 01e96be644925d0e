/*
 * Turns each button of the bubble organ into a key. Every click spawns a bubble at that button's
 * SpawnPoint child and sends it along the spawn point's up direction. It also plays the fart sound
 * picked by the button's index and adds points. On start the organ slides up from below into
 * place.
 */
using UnityEngine;

public class BubbleOrgan : MonoBehaviour 
{
    private const string SpawnPointName = "SpawnPoint";

    public float slideInTime;
    public float velocityMin;
    public float velocityMax;

    public GameObject bubblePrefab;

    public tk2dUIItem[] buttons;

    public int pointsPerInteraction = 1000;
    private string gameanalytics_HumanReadableName;
    private int gameanalytics_LevelIndex;
    private string replayOrFirstAttempt;
    private bool isFirstKeyboardTap = true;

    // Use this for initialization
    void Start()
    {
        int index = 0;
        foreach (tk2dUIItem item in buttons)
        {
            // Each callback captures its own button and index, so button i always plays sound i.
            item.OnClick += GenerateButtonClickCallback(item, index);
            index++;
        }

        DoSlideIn();
    }

    void DoSlideIn()
    {
        // The target height is read before the object is moved to -20.
        float firstButtonHeight = transform.position.y + 0.25f;
        transform.localPosition = new Vector3(0f, -20f, transform.localPosition.z);
        // The target y is divided by the board scale before tweening.
        iTween.MoveTo(gameObject, iTween.Hash("y", firstButtonHeight * (1f / Managers.boardManager.boardScale), "time", slideInTime));
    }

    System.Action GenerateButtonClickCallback(tk2dUIItem button, int index)
    {
        // The spawn point is looked up once, when the callback is built, not on each click.
        Transform spawnPoint = button.transform.FindChild(SpawnPointName);
        return () => OnButtonClick(button.gameObject, spawnPoint, index);
    }

    void OnButtonClick(GameObject button, Transform spawnPoint, int index)
    {
        GameObject bubble = Instantiate(bubblePrefab) as GameObject;
        // The bubble is parented to the button, so the spawn point's local position and scale
        // place it in the button's space.
        bubble.transform.parent = button.transform;
        bubble.transform.localPosition = spawnPoint.localPosition;
        bubble.transform.localScale = spawnPoint.localScale;


        // This flag only changes the log output; both branches go on to spawn the bubble the same
        // way.
        if (isFirstKeyboardTap)
        {
            PDebug.Log("is this the first tap? " + isFirstKeyboardTap);
            
            isFirstKeyboardTap = false;
        }

        else
        {
            PDebug.Log("is this the first tap? " + isFirstKeyboardTap);
        }


        Vector3 initialVelocity = spawnPoint.up * Random.Range(velocityMin, velocityMax);
        bubble.GetComponent<BubbleOrganBubble>().Activate(initialVelocity);

        Managers.soundManager.PlayFart(index);

        Managers.scoreManager.AddMinigamePoints(pointsPerInteraction);
    }
}
