using System;
using System.IO;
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
		dataPath = Path.Combine(Path.GetTempPath(), "marscolony-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dataPath);
		Environment.SetEnvironmentVariable("MARS_COLONY_DATA", dataPath);
		Environment.SetEnvironmentVariable("MARS_COLONY_SERVER", "http://127.0.0.1:1");
		Scenes.RegisterAll();
	}

	protected void StartGame()
	{
		Scenes.Start();
	}

	/// <summary>Runs a typed command and fails on an error or an exception it caused.</summary>
	protected string Run(string _command)
	{
		string output = Commands.Run(_command);
		Assert.False(output != null && (output.StartsWith("error") || output.StartsWith("no ") || output.Contains("exception:")), output);
		return output;
	}

	protected T Find<T>() where T : class
	{
		return UnityEngine.Object.FindObjectOfType<T>();
	}

	protected string DataFile(string _name)
	{
		return Path.Combine(dataPath, _name);
	}

	public void Dispose()
	{
		Engine.Reset();
		try
		{
			Directory.Delete(dataPath, true);
		}
		catch (IOException)
		{
		}
	}
}
