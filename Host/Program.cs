// The start program: boots the game (Game.Boot) and then reads one command a line from standard input (see Game.Execute
// for the syntax). At the end of the input it lets the game run until it waits for the player, then quits.
using System;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Game.Boot();
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                if (!Game.Execute(line))
                {
                    Game.Quit();
                    return 0;
                }
            }
            Game.RunUntilIdle();
            Game.Quit();
            return 0;
        }
    }
}
