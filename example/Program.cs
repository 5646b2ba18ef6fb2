// The example doing the engine's part: the start. It builds the scene, then runs frames and takes
// typed commands from standard input until the end of input or a quit.
using System;

public static class Program {
	public static int Main(string[] args) {
		int seed = Environment.TickCount;
		bool editor = false;
		for (int i = 0; i < args.Length; i++) {
			if (args[i] == "--seed" && i + 1 < args.Length && int.TryParse(args[i + 1], out seed)) {
				i++;
			} else if (args[i] == "--editor") {
				editor = true;
			} else {
				Console.Error.WriteLine("unknown option " + args[i]);
				return 2;
			}
		}
		var game = new Game(seed, editor);
		string line;
		while (!game.quit && (line = Console.ReadLine()) != null) {
			Console.Write(game.Run(line));
		}
		return 0;
	}
}
