using System;

/// <summary>
/// The start: plays Unity's part. It registers the scene builders, loads the main menu and runs
/// frames, taking typed commands from standard input.
/// </summary>
public static class Program
{
	/// <summary>
	/// Runs frames from typed commands until input ends or a command asks to stop; the exit code is
	/// always 0.
	/// </summary>
	public static int Main(string[] _args)
	{
		Scenes.RegisterAll();
		Scenes.Start();
		Console.WriteLine("Mars Colony: main menu loaded. Type 'help' for the commands.");

		string line;
		while ((line = Console.ReadLine()) != null)
		{
			string output = Commands.Run(line);
			// Commands.Run returns null to stop, and an empty string when there is nothing to
			// print.
			if (output == null)
			{
				return 0;
			}
			if (output.Length > 0)
			{
				Console.WriteLine(output);
			}
		}
		// Input closed without a quit command, so quit still runs before the program returns.
		Commands.Run("quit");
		return 0;
	}
}
