// Entry point: Host.exe [Scene] — starts at the scene (default Start, which holds TestShader), then reads commands from standard input.
using System;

namespace GameHostProgram
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			GameHost host = new GameHost();
			Console.WriteLine(host.Start(args.Length > 0 ? args[0] : null));
			host.Frames(1);
			Console.WriteLine("Type 'help' for the commands.");
			string line;
			while (!host.Quit && (line = Console.ReadLine()) != null)
			{
				string output = host.Execute(line);
				if (!string.IsNullOrEmpty(output)) Console.WriteLine(output);
			}
			// The program ends as the engine's player does: its worker threads stop where they are, with no abort run through them.
			Environment.Exit(0);
			return 0;
		}
	}
}
