using System;
using System.IO;

/// <summary>
/// The host's part for the game: sets the engine stand-in up, loads DownloadScene and runs the
/// input lines from a file or standard input.
/// Usage: Player DATA_FOLDER [--facebook FILE] [--billing FILE] [--cloud FILE] [--input FILE]
/// </summary>
public static class Program {
	public static int Main(string[] args) {
		if (args.Length < 1) {
			Console.Error.WriteLine("usage: Player DATA_FOLDER [--facebook FILE] [--billing FILE] [--cloud FILE] [--input FILE]");
			return 2;
		}
		string facebook = null, billing = null, cloud = null, input = null;
		for (int i = 1; i + 1 < args.Length; i += 2) {
			if (args[i] == "--facebook") facebook = args[i + 1];
			else if (args[i] == "--billing") billing = args[i + 1];
			else if (args[i] == "--cloud") cloud = args[i + 1];
			else if (args[i] == "--input") input = args[i + 1];
			else { Console.Error.WriteLine("unknown option " + args[i]); return 2; }
		}
		Scenes.Setup(args[0], facebook, billing, cloud);
		Scenes.Start();
		var commands = new Commands(Console.Out);
		using (TextReader reader = input != null ? new StreamReader(input) : Console.In) commands.RunAll(reader);
		return 0;
	}
}
