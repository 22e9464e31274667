using System;
using System.Linq;

// The start: does the engine's part. It builds the scenes, loads the main menu and runs the player
// loop on the Unity stand-in, reading the player's commands from standard input, one a line.
// `--mobile` runs it as on a phone.
Commands commands = Scenes.Start(args.Contains("--mobile"));
string line;
while ((line = Console.ReadLine()) != null && commands.Run(line))
{
}
