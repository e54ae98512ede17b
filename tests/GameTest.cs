using System;
using System.IO;
using System.Reflection;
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
		UnityEngine.SocialPlatforms.Local.SignInAccepted = true;
		Scenes.RegisterAll();
	}

	/// <summary>Launches the game as a new process would: the game's static state is cleared first.</summary>
	protected void StartGame()
	{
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
		Run("wait 6");
		Run("call LoadLevel.LoadLevelNum 2");
		Run("frames 30");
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
