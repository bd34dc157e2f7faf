// The example host: does the mod loader's and the game's part, and no more. It makes the stand-in
// game's small level, loads the plug-in as the loader does (its .cfg, then a GameObject with
// Plugin added), starts a hosted match, then reads what the local player does from standard input,
// a line at a time, and prints the plug-in's log and what happens in the world.
using System;
using System.Globalization;
using System.IO;
using StandIn;

namespace ExampleHost
{
    public static class Program
    {
        const string Help = "Say words to cast; or /buy <listing>, /use, /key <key>, /interact <object>, /turn <degrees>, /look <degrees>, /attack <monster>, /teammate <words>, /wait <seconds>, /endround, /startround, /quit";

        public static int Main(string[] args)
        {
            string configDir = Path.Combine("BepInEx", "config");
            for (int i = 0; i + 1 < args.Length; i++)
                if (args[i] == "--config") configDir = args[i + 1];
            Directory.CreateDirectory(configDir);

            Level level = Level.Build();
            Loader.Load(typeof(JujutsuWand.Plugin), configDir);
            Match.Host(level);
            Engine.Run(2f);
            Console.WriteLine("> " + Help);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0) continue;
                Console.WriteLine("> " + line);
                if (line == "/quit") break;
                try { Do(line); }
                catch (Exception e) { Console.WriteLine("! " + e.GetType().Name + ": " + e.Message); }
            }
            return 0;
        }

        // One line of input: words the player says, or one of the player's other inputs.
        static void Do(string line)
        {
            if (!line.StartsWith("/"))
            {
                PlayerInput.Say(line);
                Engine.Run(2f);
                return;
            }
            int space = line.IndexOf(' ');
            string command = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            switch (command)
            {
                case "/buy": PlayerInput.Buy(rest); break;
                case "/use": PlayerInput.UseHeld(); break;
                case "/key": PlayerInput.PressKey(rest); break;
                case "/interact": PlayerInput.Interact(rest); break;
                case "/turn": PlayerInput.Turn(float.Parse(rest, CultureInfo.InvariantCulture)); break;
                case "/look": PlayerInput.Look(float.Parse(rest, CultureInfo.InvariantCulture)); break;
                case "/attack": Match.MonsterAttack(rest); break;
                case "/teammate": PlayerInput.Say(rest, Match.Current.Teammate); break;
                case "/wait": Engine.Run(float.Parse(rest, CultureInfo.InvariantCulture)); return;
                case "/endround": Match.EndRound(); break;
                case "/startround": Match.StartRound(); break;
                default: Console.WriteLine("> " + Help); return;
            }
            Engine.Run(2f);
        }
    }
}
