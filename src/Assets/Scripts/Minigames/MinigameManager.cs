using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Runs the bonus minigame that follows a fever when a bonus peg was hit (Peg calls SetShouldActivateMinigame).
/// Once the fever score tally is showing, it puts up the master's prompt and one of the minigame prefabs
/// (blueberries, bubble organ), whose taps add points through ScoreManager.AddMinigamePoints. After
/// minigameDuration (till then it holds back the level's completion) it takes the prompt down and raises
/// OnMinigameComplete; the tally then adds the minigame points to the total. The minigame itself stays: one that
/// must finish first holds back the level's completion longer (BlueberryGameManager.CanLevelComplete).
/// </summary>
public class MinigameManager : MonoBehaviour
{
    public GameObject[] minigamePrefabs;
    public MinigamePrompt minigamePrompt;
    public float minigameDuration = 10f;

    public event Action OnMinigameComplete;

    private bool _shouldActivateMinigame;
    private bool _minigameStarted;
    private bool _minigameComplete;

    public bool shouldActivateMinigame
    {
        get { return _shouldActivateMinigame; }
    }

    public void SetShouldActivateMinigame(bool shouldActivate)
    {
        _shouldActivateMinigame = shouldActivate;
    }

    void Update()
    {
        if (_shouldActivateMinigame && !_minigameStarted && Managers.objectRegistry.feverScoreTally.gameObject.activeSelf)
        {
            _minigameStarted = true;
            StartCoroutine(RunMinigame());
        }
    }

    private IEnumerator RunMinigame()
    {
        minigamePrompt.Activate();
        Instantiate(minigamePrefabs[UnityEngine.Random.Range(0, minigamePrefabs.Length)]);
        Managers.boardManager.AllowLevelToComplete += () => _minigameComplete;

        yield return new WaitForSeconds(minigameDuration);

        _minigameComplete = true;
        minigamePrompt.gameObject.SetActive(false);
        if (OnMinigameComplete != null)
        {
            OnMinigameComplete();
        }
    }
}
