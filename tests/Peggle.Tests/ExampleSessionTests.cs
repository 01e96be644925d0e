// The README's session (Host/example-session.txt) played as the program plays it: level000's board seed is fixed, so
// the session's aims win the level with the same score every run.
using System.IO;
using Host;
using static HostSession;
using Xunit;

public class ExampleSessionTests
{
    [Fact]
    public void TheExampleSessionWinsLevel000WithTheSameScoreEachRun()
    {
        using TestWorld test = new TestWorld();
        test.UseServerCopy();
        string[] logged = Play(() =>
        {
            Game.Boot();
            // A command without its object's name is a typing slip: a note, and the session goes on.
            Assert.True(Game.Execute("tap"));
            foreach (string line in File.ReadAllLines(Path.Combine(TestWorld.RepoFolder("Host"), "example-session.txt")))
                Game.Execute(line);
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
        Assert.Equal(263900, PersistedDataManager.instance.GetLevelMaxScore(Scenes.TutorialLevel));
    }
}
