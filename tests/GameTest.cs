using System;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the game as the host does, in a data folder of its own.
/// </summary>
public abstract class GameTest : IDisposable
{
	protected readonly string dataPath;

	protected GameTest()
	{
		// Each test gets a folder of its own, so saves and files from one test never reach
		// another.
		dataPath = Path.Combine(Path.GetTempPath(), "marscolony-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dataPath);
		// The game reads its data folder and server from these variables. The server is the
		// loopback address, so no test reaches the network.
		Environment.SetEnvironmentVariable("MARS_COLONY_DATA", dataPath);
		Environment.SetEnvironmentVariable("MARS_COLONY_SERVER", "http://127.0.0.1:1");
		UnityEngine.SocialPlatforms.Local.SignInAccepted = true;
		Scenes.RegisterAll();
	}

	/// <summary>Launches the game as a new process would: the game's static state is cleared first.</summary>
	protected void StartGame()
	{
		// Static fields would otherwise keep state from the previous start. Readonly, const and
		// string fields keep their values. Open generic types are skipped because their fields
		// cannot be set.
		foreach (Type type in typeof(UIController).Assembly.GetTypes())
		{
			foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if (!field.IsInitOnly && !field.IsLiteral && field.FieldType != typeof(string) && !type.IsGenericTypeDefinition)
				{
					field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
				}
			}
		}
		UnityEngine.Purchasing.StandardPurchasingModule.Reset();
		// A fixed seed makes random rolls repeat from run to run.
		UnityEngine.Random.InitState(7);
		Scenes.Start();
	}

	/// <summary>From the main menu to the base, as a player goes: continue, then enter base _base from the planet view.
	/// The tutorial runs only when asked for.</summary>
	protected void EnterBase(int _base = 0, bool _tutorial = false)
	{
		StartGame();
		SecurePlayerPrefs.SetString("current_base", "" + _base);
		if (!_tutorial)
		{
			SecurePlayerPrefs.SetInt("tutorial_finished", 1);
		}
		Run("call MainMenuController.ContinueGame");
		// Continuing first waits out the update check, which takes about 6 s.
		Run("wait 6");
		Run("call LoadLevel.LoadLevelNum 2");
		Run("frames 30");
	}

	/// <summary>Runs a typed command and fails on an error or an exception it caused.</summary>
	protected string Run(string _command)
	{
		string output = Commands.Run(_command);
		// An output that starts with "error" or "no ", or that holds "exception:", fails the test.
		// So a command whose normal answer starts with "no " cannot go through Run.
		Assert.False(output != null && (output.StartsWith("error") || output.StartsWith("no ") || output.Contains("exception:")), output);
		return output;
	}

	protected T Find<T>() where T : class
	{
		return UnityEngine.Object.FindObjectOfType<T>();
	}

	protected bool Showing(string _state)
	{
		// A state name with no UIState throws instead of returning false.
		return System.Array.Find(UnityEngine.Object.FindObjectsOfType<UIState>(), s => s.name == _state).display.activeSelf;
	}

	protected string DataFile(string _name)
	{
		return Path.Combine(dataPath, _name);
	}

	/// <summary>Moves every date written in the saves back by _age, as if the game had been closed that long.</summary>
	protected void AgeSaves(TimeSpan _age)
	{
		foreach (string file in Directory.GetFiles(dataPath, "pelbebexbase*.save"))
		{
			DateTime written = File.GetLastWriteTime(file);
			byte[] bytes = File.ReadAllBytes(file);
			MemoryStream aged = new MemoryStream();
			for (int i = 0; i < bytes.Length; i++)
			{
				int length = bytes[i];
				DateTime date;
				// A string in the save is read as one length byte followed by its text. Only
				// strings of 8 to 39 bytes that parse as a date and hold a colon are rewritten, so
				// plain numbers are left alone.
				if (length >= 8 && length < 40 && i + length < bytes.Length &&
					DateTime.TryParse(Encoding.UTF8.GetString(bytes, i + 1, length), out date) && Encoding.UTF8.GetString(bytes, i + 1, length).Contains(':'))
				{
					// The new date may be longer or shorter, so the file is rebuilt with a fresh
					// length byte.
					byte[] older = Encoding.UTF8.GetBytes((date - _age).ToString());
					aged.WriteByte((byte)older.Length);
					aged.Write(older, 0, older.Length);
					i += length;
				}
				else
				{
					aged.WriteByte(bytes[i]);
				}
			}
			File.WriteAllBytes(file, aged.ToArray());
			// The old write time is put back so the file does not look freshly saved.
			File.SetLastWriteTime(file, written);
		}
	}

	public void Dispose()
	{
		Engine.Reset();
		// A folder that cannot be deleted is left behind rather than failing the test.
		try
		{
			Directory.Delete(dataPath, true);
		}
		catch (IOException)
		{
		}
	}
}
