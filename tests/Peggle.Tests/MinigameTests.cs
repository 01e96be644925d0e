// The bonus minigame (MinigameManager): a bonus peg hit makes one follow the fever; it starts once the fever score
// tally shows, its taps add minigame points that the tally shows, and it reports completion after its duration.
using UnityEngine;
using Xunit;

public class MinigameTests
{
    [Fact]
    public void ABonusPegHitStartsTheMinigameWhenTheFeverTallyShows()
    {
        using TestWorld test = new TestWorld();
        GameObject managers = LevelRig.Build(out _);
        GameObject masters = new GameObject("Masters");
        masters.tag = "masters";
        masters.AddComponent<EmptyMaster>().promptString = "Tap the organ!";
        managers.AddComponent<MasterPowersManager>();
        MinigameManager minigames = managers.AddComponent<MinigameManager>();
        minigames.minigameDuration = 5f;
        minigames.minigamePrompt = LevelRig.Child("MinigamePrompt", managers).AddComponent<MinigamePrompt>();
        minigames.minigamePrompt.minigameText = LevelRig.Text("PromptText", minigames.minigamePrompt.gameObject);
        EngineLoop.RegisterPrefab("Test/BubbleOrgan", BubbleOrganPrefab);
        minigames.minigamePrefabs = new[] { Resources.Load<GameObject>("Test/BubbleOrgan") };
        // The fever score tally (its tweens wait out the test, so the minigame text is all it shows).
        FeverScoreTally tally = new GameObject("FeverScoreTally").AddComponent<FeverScoreTally>();
        tally.delayTime = 60f;
        tally.textUpper = LevelRig.Text("Upper", tally.gameObject);
        tally.textLower1 = LevelRig.Text("Lower1", tally.gameObject);
        tally.textLower2 = LevelRig.Text("Lower2", tally.gameObject);
        tally.textMinigame = LevelRig.Text("Minigame", tally.gameObject);
        managers.GetComponent<ObjectRegistry>().feverScoreTally = tally;
        managers.SetActive(true);
        int completed = 0;
        minigames.OnMinigameComplete += () => completed++;
        EngineLoop.Step(1f / 60f);

        // Peg.OnCollision on a bonus peg; the minigame waits for the tally (FeverManager's end of the fever).
        Managers.minigameManager.SetShouldActivateMinigame(true);
        EngineLoop.RunFor(0.5f);
        Assert.Null(GameObject.Find("BubbleOrgan(Clone)"));
        tally.Activate();
        EngineLoop.RunFor(0.5f);
        Assert.True(minigames.minigamePrompt.gameObject.activeSelf);
        Assert.Equal("Tap the organ!", minigames.minigamePrompt.minigameText.text);
        BubbleOrgan organ = GameObject.Find("BubbleOrgan(Clone)").GetComponent<BubbleOrgan>();

        organ.buttons[0].SimulateClick();
        Assert.Equal(1000, Managers.scoreManager.minigamePoints);
        Assert.Equal("MINIGAME BONUS 1000", tally.textMinigame.text);
        Assert.Equal(0, completed);
        EngineLoop.RunFor(5f);
        Assert.Equal(1, completed);
        Assert.False(minigames.minigamePrompt.gameObject.activeSelf);
        Assert.True(test.Exceptions.Count == 0, string.Join("\n----\n", test.Exceptions));
        Assert.Empty(test.Errors);
    }

    // The bubble organ minigame: one key with its bubble spawn point.
    static GameObject BubbleOrganPrefab()
    {
        GameObject go = new GameObject("BubbleOrgan");
        GameObject bubble = new GameObject("Bubble");
        bubble.transform.parent = go.transform;
        bubble.SetActive(false);
        bubble.AddComponent<BubbleOrganBubble>();
        GameObject key = LevelRig.Child("Key", go);
        key.AddComponent<BoxCollider>();
        LevelRig.Child("SpawnPoint", key);
        BubbleOrgan organ = go.AddComponent<BubbleOrgan>();
        organ.bubblePrefab = bubble;
        organ.buttons = new[] { key.AddComponent<tk2dUIItem>() };
        return go;
    }
}
