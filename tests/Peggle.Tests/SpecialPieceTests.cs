// The special board pieces of level006, the curated level007 and the peg grid of level008 (Host/SpecialPieces.cs), played through the Host: each
// shot is aimed until the guide shows the ball's first hit on the piece, then fired; the screen's lines and the pieces'
// objects show what they did. Swarm: the fever ball of level000. Egg-net offer: the egg of level002.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using static HostSession;
using UnityEngine;
using Xunit;

public class SpecialPieceTests
{
    [Fact]
    public void TheTimeBombCountsDownAndItsUnpaidOfferEndsTheLevel()
    {
        using TestWorld test = new TestWorld();
        string[] logged = Play(() =>
        {
            Start(test, SpecialPieces.PiecesBoard(), CoinsOff, "Spider", "Baddies");
            Shown("TimeBomb 3 turns");
            // Into the fire pit, away from the bomb and the orange pegs: a turn each shot.
            Shoot("FirePit");
            Shown("TimeBomb 2 turns");
            Shoot("FirePit");
            Shoot("FirePit");
            Assert.True(DialogNames().Contains("PointOfLossDialog"), ScreenPrinter.Describe());
            Assert.Contains("Header: \"A Time Bomb Exploded!\"", ScreenPrinter.DialogLines(Dialog("PointOfLossDialog")));
            Assert.Equal(BoardManager.State.AboutToLose, Managers.boardManager.state);

            Game.Execute("click PointOfLossDialog/BuyButton");
            Assert.Contains("Result: \"Purchase canceled.\"", ScreenPrinter.DialogLines(Dialog("PointOfLossDialog")));
            Shown("TimeBomb 0 turns");
            Game.Execute("click PointOfLossDialog/EndGameButton");
            Game.Execute("wait 5");
            Assert.Contains("Outcome: \"Level Failed\"", ScreenPrinter.DialogLines(Dialog("PostLevelDialog")));
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
    }

    [Fact]
    public void TheBombIsDefusedTheKeyOpensTheGateTheToggleSwitchesTheBlockerAndThePitBurns()
    {
        using TestWorld test = new TestWorld();
        string[] logged = Play(() =>
        {
            Start(test, SpecialPieces.PiecesBoard(), null, "Spider", "Baddies");
            // (A ball may bounce off another piece first: a piece gets a second and third shot.)
            ShootUntil("TimeBomb", () => GameObject.Find("TimeBomb") == null, 2);
            Assert.NotNull(GameObject.Find("Gate"));
            Shown("Blocker shut");
            ShootUntil("Key", () => GameObject.Find("Gate") == null);
            ShootUntil("ToggleButton", () => ScreenPrinter.Describe().Contains("ToggleButton off"));
            Shown("Blocker open");

            ShootUntil("FirePit", () => !ScreenPrinter.Describe().Contains("FirePit firepit_3"));
            Assert.Equal(BoardManager.State.ReadyToShoot, Managers.boardManager.state);
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
    }

    [Fact]
    public void TheBarrelExplodesAndClearsThePegsItRestsOn()
    {
        using TestWorld test = new TestWorld();
        string[] logged = Play(() =>
        {
            Start(test, SpecialPieces.PiecesBoard(), null, "Spider", "Baddies");
            ExplodingBarrel barrel = GameObject.Find("Barrel").GetComponent<ExplodingBarrel>();
            Peg[] near = Managers.pegManager.allPegsAndBricks.Where(peg => Vector3.Distance(peg.transform.position, barrel.transform.position) < 1f).ToArray();
            Assert.NotEmpty(near);
            ShootUntil("Barrel", () => barrel.Exploded);
            Assert.Contains(near, peg => peg == null);
            Assert.Equal(BoardManager.State.ReadyToShoot, Managers.boardManager.state);
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
    }

    [Fact]
    public void TheAutoCannonCatchesTheBallAndFiresItAndThePegsMove()
    {
        using TestWorld test = new TestWorld();
        string[] logged = Play(() =>
        {
            Start(test, SpecialPieces.PiecesBoard(), null, "TimeBomb", "Spider", "Baddies");
            Vector3 moving = GameObject.Find("MovingPeg1").transform.position;
            Game.Execute("wait 1");
            Assert.NotEqual(moving.x, GameObject.Find("MovingPeg1").transform.position.x);
            Assert.Equal(moving.y, GameObject.Find("MovingPeg1").transform.position.y, 3);

            // Each frame: whether the ball is hidden in the cannon, and the ball's velocity after it shows again.
            bool hidden = false;
            Vector2 firedVelocity = Vector2.zero;
            Action watch = () =>
            {
                foreach (Ball ball in Managers.boardManager.GetBallList())
                {
                    if (ball == null) continue;
                    if (!ball.gameObject.activeSelf) hidden = true;
                    else if (hidden && firedVelocity == Vector2.zero) firedVelocity = new Vector2(ball.GetPhysShape().GetVelocity().x, ball.GetPhysShape().GetVelocity().y);
                }
            };
            EngineLoop.BeforeUpdate += watch;
            try
            {
                Shoot("AutoCannon");
                // (the run hands back while the cannon holds the ball)
                Game.Execute("wait 5");
            }
            finally
            {
                EngineLoop.BeforeUpdate -= watch;
            }
            Assert.True(hidden);
            // Fired along the cannon's up: to the right and down.
            Assert.True(firedVelocity.x > 0f && firedVelocity.y < 0f, firedVelocity.ToString());
            Assert.Equal(BoardManager.State.ReadyToShoot, Managers.boardManager.state);
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
    }

    [Fact]
    public void TheSpiderWebsAndTheBaddiesGoopPegsUntilTheyAreShot()
    {
        using TestWorld test = new TestWorld();
        string[] logged = Play(() =>
        {
            Start(test, SpecialPieces.PiecesBoard(), null, "TimeBomb");
            // At the first ready-to-shoot the spider webs a peg and each baddie hops onto one and goops it.
            Assert.Contains(Managers.pegManager.allPegsAndBricks, peg => peg.GetArmorType() == Peg.ArmorType.Webbed);
            Assert.Contains(Managers.pegManager.allPegsAndBricks, peg => peg.GetArmorType() == Peg.ArmorType.Goop);
            Shown("Spider ready");

            ShootUntil("Spider", () => ScreenPrinter.Describe().Contains("Spider dizzy"));
            // A baddie sits on its peg: the ball meets it first (the higher one: the top row is in front of the lower).
            for (int shots = 0; Baddies().Length == 2 && shots < 5; shots++)
            {
                Shoot(Baddies().OrderByDescending(baddie => baddie.transform.position.y).First().gameObject);
            }
            Assert.True(Baddies().Length < 2, ScreenPrinter.Describe());
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
    }

    [Fact]
    public void TheFeverBallSwarms()
    {
        using TestWorld test = new TestWorld();
        test.UseServerCopy();
        string[] logged = Play(() =>
        {
            Game.Boot();
            Game.Execute("click AcceptButton");
            PassFirstLevelIntro();
            int boids = 0;
            Action watch = () =>
            {
                foreach (Ball ball in Managers.boardManager.GetBallList())
                {
                    SwarmingEmitter swarm = ball != null ? ball.GetComponent<SwarmingEmitter>() : null;
                    if (swarm != null && swarm.enabled) boids = Math.Max(boids, swarm.flock.boids.Count);
                }
            };
            EngineLoop.BeforeUpdate += watch;
            try
            {
                for (int turns = 0; Managers.boardManager.state != BoardManager.State.LevelFinished && turns < 15; turns++)
                {
                    Peg target = Managers.pegManager.redPegsAndBricks.FirstOrDefault(peg => peg != null && !peg.IsTouched());
                    if (Managers.boardManager.state == BoardManager.State.ReadyToShoot && target != null)
                    {
                        Shoot(target.gameObject);
                    }
                    else
                    {
                        Game.Execute("wait 5");
                    }
                }
            }
            finally
            {
                EngineLoop.BeforeUpdate -= watch;
            }
            Assert.True(Managers.boardManager.state == BoardManager.State.LevelFinished, ScreenPrinter.Describe());
            Assert.Equal(6, boids);
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ACuratedLevelRefillsAndRecoloursItsPegsAfterEachShot(bool shuffle)
    {
        using TestWorld test = new TestWorld();
        string[] logged = Play(() =>
        {
            Start(test, SpecialPieces.CuratedBoard(), () =>
            {
                // The A/B test's cr_shuffle reaches the manager.
                foreach (string file in Directory.GetFiles(Environment.GetEnvironmentVariable("PEGGLE_SERVER_ROOT"), "abTestData.json", SearchOption.AllDirectories))
                {
                    File.WriteAllText(file, File.ReadAllText(file).Replace("\"life_recharge\"", "\"cr_shuffle\": \"" + (shuffle ? "true" : "false") + "\", \"life_recharge\""));
                }
            });
            Assert.Equal(shuffle, Managers.curatedRandomnessManager.shufflePegsEveryShot);
            Peg[] pegs = GameObject.Find("Level Objects").GetComponentsInChildren<Peg>(true);
            Assert.Equal(45, pegs.Length);
            // The tunables' curated data: 2 to 3 orange pegs on the board at a time.
            Assert.InRange(pegs.Count(peg => peg.type == Peg.Type.Red), 2, 3);
            for (int shot = 0; shot < 2; shot++)
            {
                Peg target = Managers.pegManager.redPegsAndBricks.First(peg => peg != null && !peg.IsTouched());
                Shoot(target.gameObject);
                // Back to the next shot with every hit peg refilled, untouched, and orange pegs coloured anew.
                Assert.Equal(BoardManager.State.ReadyToShoot, Managers.boardManager.state);
                // (A shuffle may drop one blue peg off the board until the next refill.)
                Assert.InRange(pegs.Count(peg => peg.gameObject.activeInHierarchy && !peg.IsTouched()), shuffle ? 44 : 45, 45);
                Assert.InRange(pegs.Count(peg => peg.type == Peg.Type.Red), 1, 3);
            }
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
    }

    [Fact]
    public void APegGridRefillsItsEmptiedCellsAfterEachShotUntilTheLevelEnds()
    {
        using TestWorld test = new TestWorld();
        string[] logged = Play(() =>
        {
            Start(test, SpecialPieces.GridBoard());
            PegGrid grid = GameObject.Find("PegGrid").GetComponent<PegGrid>();
            for (int shot = 0; shot < 10 && Managers.boardManager.state == BoardManager.State.ReadyToShoot; shot++)
            {
                // Every cell holds an untouched peg, at most 2 of them orange.
                Peg[] pegs = grid.GetComponentsInChildren<Peg>();
                Assert.Equal(35, pegs.Count(peg => !peg.IsRemoved && !peg.IsTouched()));
                Assert.InRange(pegs.Count(peg => peg.type == Peg.Type.Red), 1, 2);
                Shoot(pegs.Where(peg => peg.type == Peg.Type.Red).OrderBy(peg => peg.gridY).First().gameObject);
            }
            // (the run hands back while the fever's tally shows)
            Game.Execute("wait 5");
            Assert.Contains("PostLevelDialog", DialogNames());
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
    }

    [Fact]
    public void AnEggOffTheBoardOffersTheEggNetUnpaidThenTheLevelIsLost()
    {
        using TestWorld test = new TestWorld();
        string[] logged = Play(() =>
        {
            Start(test, Boards.Find("level002"), CoinsOff);
            // The host's egg stays where it is put: the test puts it below the floor, as a falling egg would be.
            GameObject.Find("Egg").GetComponent<EggHatcher>().ResetPosition(new Vector3(0f, Managers.boardManager.floorY - 1f, 0f));
            Game.Execute("wait 1");
            Assert.Contains("Header: \"An Egg Dropped!\"", ScreenPrinter.DialogLines(Dialog("PointOfLossDialog")));
            Assert.Equal(BoardManager.State.AboutToLose, Managers.boardManager.state);
            Game.Execute("click PointOfLossDialog/BuyButton");
            Assert.Contains("Result: \"Purchase canceled.\"", ScreenPrinter.DialogLines(Dialog("PointOfLossDialog")));
            Game.Execute("click PointOfLossDialog/EndGameButton");
            Game.Execute("wait 5");
            Assert.Contains("Outcome: \"Level Failed\"", ScreenPrinter.DialogLines(Dialog("PostLevelDialog")));
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
    }

    // Loads the board (as level001, with a copy of stubs/Server; without the named pieces, so that the ball's path does not
    // hang on where the spider and the baddies put their armour, nor the time bomb end a long test) and plays it from its
    // intro dialog.
    static void Start(TestWorld test, Board board, Action editServer = null, params string[] without)
    {
        TestLevel.Load(test, board, managers =>
        {
            editServer?.Invoke();
            foreach (string name in without)
            {
                if (name == "Baddies") managers.GetComponent<BaddieManager>().baddieCount = 0;
                else GameObject.Find(name).SetActive(false);
            }
        });
        Game.Execute("click PlayButton");
        Assert.Equal(BoardManager.State.ReadyToShoot, Managers.boardManager.state);
    }

    // The offers' money route: coins off in the A/B data.
    static void CoinsOff()
    {
        foreach (string file in Directory.GetFiles(Environment.GetEnvironmentVariable("PEGGLE_SERVER_ROOT"), "abTestData.json", SearchOption.AllDirectories))
        {
            File.WriteAllText(file, File.ReadAllText(file).Replace("\"enable_currency\": \"true\"", "\"enable_currency\": \"false\""));
        }
    }

    static Baddie[] Baddies()
    {
        return Managers.physLibManager.physicsComponents.OfType<Baddie>().ToArray();
    }

    // The screen's special pieces line shows the text.
    static void Shown(string text)
    {
        string screen = ScreenPrinter.Describe();
        Assert.True(screen.Split('\n').Single(line => line.StartsWith("  special pieces:")).Contains(text), text + " not in:\n" + screen);
    }

    // Shoots at the named object until done (at most tries shots), then checks that it is done.
    static void ShootUntil(string name, Func<bool> done, int tries = 3)
    {
        for (int i = 0; i < tries && !done() && GameObject.Find(name) != null && Managers.boardManager.state == BoardManager.State.ReadyToShoot; i++)
        {
            Shoot(name);
        }
        Assert.True(done(), name + ":\n" + ScreenPrinter.Describe());
    }

    // Aims at the named object until the guide shows the ball's first hit on it, then fires.
    static void Shoot(string name)
    {
        Shoot(GameObject.Find(name));
    }

    static void Shoot(GameObject target)
    {
        GameObject guideHit = Managers.objectRegistry.primaryShooter.guideHitObject;
        Vector3 point = Camera.main.WorldToScreenPoint(target.transform.position);
        string aim = FormattableString.Invariant($"drag GuideHit {point.x:0} {point.y:0}");
        // The guide's hit is the ball's centre touching the target: its radius plus the ball's away.
        float near = target.GetComponent<Collider>().bounds.extents.x + 0.3f;
        for (int i = 0; i < 6 && Vector2.Distance(guideHit.transform.position, target.transform.position) > near; i++)
        {
            Game.Execute(aim);
        }
        Game.Execute("tap TouchTarget");
    }
}
