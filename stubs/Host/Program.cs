// Stands in for the Unity player: builds the game or the editor scene, then runs its frames from
// the commands typed on standard input, until the input ends.
using System;
using UnityEngine;

static class Program
{
	static int Main(string[] args)
	{
		if (args.Length == 0 || (args[0] != "game" && args[0] != "editor"))
		{
			Console.WriteLine("usage: Host game [--debug-ads] | Host editor");
			return 1;
		}
		GameObject scene = args[0] == "game" ? Scenes.Game(Array.IndexOf(args, "--debug-ads") > 0) : Scenes.Editor();
		Commands commands = new Commands(scene, Console.Out);
		commands.Frame();
		string line;
		while ((line = Console.ReadLine()) != null)
			commands.Execute(line);
		return 0;
	}
}
