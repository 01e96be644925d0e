// The made-up boards: what differs from level to level (the level data a Unity scene would hold): the pegs (a simple
// pattern; some forced orange or green so that a level plays the same each time), how many pegs of each colour the
// board colours in, the balls, the star thresholds and the master.
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    public class Board
    {
        public string sceneName;
        public string descriptiveName;
        public int ballCount = 10;
        public int orangePegs;
        public int greenPegs;
        public int purplePegs = 1;
        /// PegManager.maxRandomSeed: the board's random seed is drawn from 1 to this (exclusive) when the level starts. The
        /// made-up boards keep it at 2: the seed is always 1 (it feeds the colours, the purple peg and the shot refinement),
        /// so a board plays the same every run.
        public int maxRandomSeed = 2;
        public int[] starThresholds = { 100000, 200000, 300000 };
        public MasterPowersManager.MasterPowerID master = MasterPowersManager.MasterPowerID.BJORN;
        public bool bossBattle;
        public string seriesID;
        public bool switchMaster;
        public readonly List<PegSpot> pegs = new List<PegSpot>();
    }

    /// A peg's place on the board (world units before the board's scale) and whether it is forced orange or green.
    public struct PegSpot
    {
        public float x;
        public float y;
        public Peg.AllowedState orange;
        public Peg.AllowedState green;
        public bool brick;
        public bool bonus;
    }

    public static class Boards
    {
        public static readonly List<Board> All = new List<Board>
        {
            Tutorial(),
            Force(Grid("level001", "Level001", 10, 8, 2, 11, -7.5f, 2f), new[] { 66, 68, 70, 74, 76, 57, 60, 63 }, 71),
            BonusPegAndSwitchMaster(Force(Grid("level002", "Level002", 15, 10, 2, 9, -6.5f, 3f), new[] { 54, 55, 56, 60, 61, 62, 46, 48, 50, 52 }, 57), 58),
            Grid("level003", "Level003", 12, 12, 2, 13, -5f, 4f),
            BoardPieces.DropTheGem(),
            BoardPieces.ClearTheBoard(),
            SpecialPieces.PiecesBoard(),
            SpecialPieces.CuratedBoard(),
            SpecialPieces.GridBoard(),
            Boss(Grid("level009", "Level009", 10, 8, 1, 11, -6f, 3f)),
        };

        // level000: a close row of pegs (too close for the ball to pass between them) with three orange pegs, and a
        // lower row with a green one; the orange and green pegs are forced, so the board is the same every time.
        private static Board Tutorial()
        {
            var board = new Board { sceneName = Scenes.TutorialLevel, descriptiveName = "Level000", ballCount = 10, orangePegs = 3, greenPegs = 1, purplePegs = 1 };
            for (int i = -8; i <= 8; i++)
            {
                float x = i * 0.5f;
                bool orange = i == -5 || i == 0 || i == 5;
                Add(board, x, 0f, orange ? Peg.AllowedState.Forced : Peg.AllowedState.Disallowed, Peg.AllowedState.Disallowed);
            }
            for (int i = -3; i <= 3; i++)
            {
                Add(board, i * 1.2f, -4f, Peg.AllowedState.Disallowed, i == -2 ? Peg.AllowedState.Forced : Peg.AllowedState.Disallowed);
            }
            return board;
        }

        // A staggered grid of pegs; the board colours the given numbers of pegs at random.
        private static Board Grid(string scene, string name, int balls, int orange, int green, int columns, float yFrom, float yTo)
        {
            var board = new Board { sceneName = scene, descriptiveName = name, ballCount = balls, orangePegs = orange, greenPegs = green, purplePegs = 1 };
            int row = 0;
            for (float y = yFrom; y <= yTo + 0.01f; y += 1.5f, row++)
            {
                float offset = (row % 2) * 0.4f;
                for (int c = 0; c < columns; c++)
                {
                    float x = -4f + offset + c * (8f / (columns - 1)) * 0.95f;
                    Add(board, x, y, Peg.AllowedState.Allowed, Peg.AllowedState.Allowed);
                }
            }
            return board;
        }

        // level001: its orange pegs are forced, in the two top rows, and one of its green pegs, in the middle of the top
        // row (Peg72, at 310 641 on screen, where the player aims to start the master's power): it plays the same way
        // each time.
        private static Board Force(Board board, int[] orange, int green)
        {
            foreach (int index in orange)
            {
                PegSpot spot = board.pegs[index];
                spot.orange = Peg.AllowedState.Forced;
                spot.green = Peg.AllowedState.Disallowed;
                board.pegs[index] = spot;
            }
            PegSpot greenSpot = board.pegs[green];
            greenSpot.orange = Peg.AllowedState.Disallowed;
            greenSpot.green = Peg.AllowedState.Forced;
            board.pegs[green] = greenSpot;
            return board;
        }

        private static void Add(Board board, float x, float y, Peg.AllowedState orange, Peg.AllowedState green)
        {
            board.pegs.Add(new PegSpot { x = x, y = y, orange = orange, green = green });
        }

        // level009: a boss battle (the player's master against EVIL_BJORN, turn about), a series of one level.
        private static Board Boss(Board board)
        {
            board.bossBattle = true;
            board.seriesID = "boss1";
            return board;
        }

        // level002: its orange pegs and a green one forced in the two top rows (as level001's), a bonus peg in the middle
        // of the top row (a hit on it brings a minigame after the fever; the board has five more balls for the shots it
        // takes) and the SwitchMaster button beside the cannon.
        private static Board BonusPegAndSwitchMaster(Board board, int bonus)
        {
            PegSpot spot = board.pegs[bonus];
            spot.orange = Peg.AllowedState.Disallowed;
            spot.green = Peg.AllowedState.Disallowed;
            spot.bonus = true;
            board.pegs[bonus] = spot;
            board.switchMaster = true;
            return board;
        }

        public static Board Find(string sceneName)
        {
            return All.Find(b => b.sceneName == sceneName);
        }
    }
}
