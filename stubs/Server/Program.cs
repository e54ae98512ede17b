// Stand-in for the game's web servers: starts them on 127.0.0.1 and runs until stopped.
using System;
using System.IO;
using System.Threading;

namespace MarsColonyServer
{
	public static class Program
	{
		/// <summary>Arguments: [update folder] [revision]. The port comes from MARS_COLONY_SERVER, else 8642.</summary>
		public static int Main(string[] _args)
		{
			string folder = _args.Length > 0 ? _args[0] : FindGameData();
			int revision = _args.Length > 1 ? int.Parse(_args[1]) : 1;
			string address = Environment.GetEnvironmentVariable("MARS_COLONY_SERVER");
			int port = string.IsNullOrEmpty(address) ? 8642 : new Uri(address).Port;

			StandInServer server = new StandInServer(port, folder, revision);
			server.Log = Console.Out;
			server.Start();
			Console.WriteLine("Servers on http://127.0.0.1:" + port + "/ (update revision " + server.Updates.Revision
				+ (folder == null ? ", no update files" : " from " + folder) + "). Ctrl+C stops them.");
			ManualResetEvent stop = new ManualResetEvent(false);
			Console.CancelKeyPress += (_sender, _e) => { _e.Cancel = true; stop.Set(); };
			stop.WaitOne();
			server.Stop();
			return 0;
		}

		/// <summary>The game's own data files, src/Assets/_PelbeBex/Data, looked for from here upwards.</summary>
		static string FindGameData()
		{
			for (DirectoryInfo dir = new DirectoryInfo(Directory.GetCurrentDirectory()); dir != null; dir = dir.Parent)
			{
				string path = Path.Combine(dir.FullName, "src", "Assets", "_PelbeBex", "Data");
				if (Directory.Exists(path))
				{
					return path;
				}
			}
			return null;
		}
	}
}
