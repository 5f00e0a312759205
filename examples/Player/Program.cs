using System;
using Player;

// Starts the game on the stand-in engine: loads the scene given as argument (default Main) and
// reads typed commands, one a line.
Commands.Start(args.Length > 0 ? args[0] : Game.Constants.SCENE_NAME_MAIN);
Console.WriteLine(Commands.Status());
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
	Console.WriteLine(Commands.Execute(line));
}
