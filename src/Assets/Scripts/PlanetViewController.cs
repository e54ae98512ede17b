using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The planet view: every base's stockpile, read from and written back to that base's save, and the way into a base.
/// A base's resources are the first blob of its save (its ResourceController is the base scene's first data handler).
/// </summary>
public class PlanetViewController : MonoBehaviour
{
	public ResourceController[] baseResourceControllers;

	private string[] savePaths;



	void Start()
	{
		savePaths = new string[baseResourceControllers.Length];
		for (int i = 0; i < baseResourceControllers.Length; i++)
		{
			string path = GetSavePath(i);
			if (path == null)
			{
				continue;
			}

			try
			{
				using (BinaryReader reader = new BinaryReader(File.Open(path, FileMode.Open)))
				{
					baseResourceControllers[i].Load(reader);
				}
				savePaths[i] = path;
			}
			catch (Exception e)
			{
				Debug.Log("Can't read the resources of base " + i + ": " + e.Message);
				baseResourceControllers[i].InitializeValues();
			}
		}
	}



	// MISC METHODS ============================================================================================
	/// <summary>
	/// The save DataManager would load for this base: none without the primary save, else the newer of the save
	/// and its backup.
	/// </summary>
	private static string GetSavePath(int _base)
	{
		string primary = Application.persistentDataPath + "/pelbebexbase" + _base + ".save";
		string backup = Application.persistentDataPath + "/pelbebexbase" + _base + "b.save";
		if (!File.Exists(primary))
		{
			return null;
		}
		return (!File.Exists(backup) || File.GetLastWriteTime(primary) >= File.GetLastWriteTime(backup)) ? primary : backup;
	}

	public void SaveResourceControllers()
	{
		for (int i = 0; i < baseResourceControllers.Length; i++)
		{
			string path = savePaths[i];
			if (path == null)
			{
				continue;
			}

			byte[] rest;
			using (BinaryReader reader = new BinaryReader(File.Open(path, FileMode.Open)))
			{
				// ResourceController.Save: the type count, then count, cap and ideal count per type
				int numTypes = reader.ReadInt32();
				reader.BaseStream.Position += numTypes * 3 * sizeof(int);
				rest = reader.ReadBytes((int)(reader.BaseStream.Length - reader.BaseStream.Position));
			}

			using (BinaryWriter writer = new BinaryWriter(File.Open(path, FileMode.Create)))
			{
				baseResourceControllers[i].Save(writer);
				writer.Write(rest);
			}
		}
	}

	public void EnterBase(int _base)
	{
		SaveResourceControllers();
		SecurePlayerPrefs.SetString("current_base", string.Empty + _base);
		SecurePlayerPrefs.Save();
		SceneManager.LoadScene(2);
	}
}
