using System;
using System.Linq;

namespace Example
{
    // Starts the plug-in as the game would and plays the actions given on the command line.
    public static class Program
    {
        public static int Main(string[] args)
        {
            bool emotes = args.Contains("--emotes");
            Host host = Host.Load(emotes, Console.Out);
            host.StartGame();
            Console.WriteLine($"Spawned: player {host.player.name} on team {host.player.teamComponent.teamIndex}, enemy {host.enemy.name} from {host.enemyMaster.name} on team {host.enemy.teamComponent.teamIndex}");
            Console.WriteLine(host.Status());
            foreach (string action in args.Where(a => a != "--emotes"))
            {
                Console.WriteLine($"> {action}");
                Console.WriteLine(host.Run(action));
            }
            return 0;
        }
    }
}
