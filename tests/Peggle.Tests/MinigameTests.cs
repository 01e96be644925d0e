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
        EngineLoop.RegisterPrefab("Test/BubbleOrgan", BubbleOrganPrefab);
        MinigameManager minigames = null;
        FeverScoreTally tally = null;
        TestLevel.Load(test, TestLevel.Row(2), managers =>
        {
            minigames = managers.GetComponent<MinigameManager>();
            minigames.minigameDuration = 5f;
            minigames.minigamePrompt = Child("MinigamePrompt", managers).AddComponent<MinigamePrompt>();
            minigames.minigamePrompt.minigameText = Child("PromptText", minigames.minigamePrompt.gameObject).AddComponent<tk2dTextMesh>();
            minigames.minigamePrefabs = new[] { Resources.Load<GameObject>("Test/BubbleOrgan") };
            // The level's master (Bjorn) gives the prompt; the tally's tweens wait out the test, so the minigame text
            // is all it shows.
            GameObject.Find("Masters").GetComponent<SuperGuide>().promptString = "Tap the organ!";
            tally = managers.GetComponent<ObjectRegistry>().feverScoreTally;
            tally.delayTime = 60f;
        });
        int completed = 0;
        minigames.OnMinigameComplete += () => completed++;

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
        GameObject bubble = Child("Bubble", go);
        bubble.SetActive(false);
        bubble.AddComponent<BubbleOrganBubble>();
        GameObject key = Child("Key", go);
        key.AddComponent<BoxCollider>();
        Child("SpawnPoint", key);
        BubbleOrgan organ = go.AddComponent<BubbleOrgan>();
        organ.bubblePrefab = bubble;
        organ.buttons = new[] { key.AddComponent<tk2dUIItem>() };
        return go;
    }

    static GameObject Child(string name, GameObject parent)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go;
    }
}
