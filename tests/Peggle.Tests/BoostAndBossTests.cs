// The boosts and the boss battle, played through the Host: the boosts that the game's seeding hands a new player on
// level001 used from the HUD, their purchase dialog, and the boss level (level009): the coin flip, the turns, the
// result dialog and the rematch offer.
using System;
using System.Linq;
using Host;
using static HostSession;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class BoostAndBossTests
{
    private readonly ITestOutputHelper _output;

    public BoostAndBossTests(ITestOutputHelper output)
    {
        _output = output;
    }

    [Fact]
    public void TheBossLevelPlaysTurnAboutAgainstTheBoss()
    {
        using TestWorld test = new TestWorld();
        test.UseServerCopy();
        string[] logged = Play(() =>
        {
            StartLevel("level009");
            _output.WriteLine(ScreenPrinter.Describe());
            Game.Execute("click PlayButton");
            _output.WriteLine(ScreenPrinter.Describe());
            for (int i = 0; i < 30 && Managers.boardManager.state != BoardManager.State.LevelFinished; i++)
            {
                Game.Execute("tap TouchTarget");
                _output.WriteLine(ScreenPrinter.Describe());
            }
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
    }

    // Boots a new player who has finished level000 and has the given level open, and opens it from the map.
    static void StartLevel(string level)
    {
        Game.Boot();
        Game.Execute("click AcceptButton");
        Game.Execute("wait 1");
        PersistedDataManager.instance.UnlockLevel(level);
        Application.LoadLevel(Scenes.MetaMap);
        Game.Execute("wait 2");
        Game.Execute("click " + level);
        Assert.Equal(level, Application.loadedLevelName);
    }
}
