/*
 * Builds the three files of each base slot 0 to 3 under persistentDataPath: main save, backup and
 * autosave. SaveExists checks only main and backup, so an autosave alone does not count.
 * ClearBases also deletes the resource shipment save.
 */
using UnityEngine;
using System.IO;

/// <summary>
/// The player's bases on this device: each one's save, its backup and its autosave.
/// </summary>
public static class BaseManager
{
	public const int MAX_BASES = 4;



	// MISC METHODS ============================================================================================
	static string[] BaseFiles(int _base)
	{
		string path = Application.persistentDataPath;
		return new string[] { path + "/pelbebexbase" + _base + ".save", path + "/pelbebexbase" + _base + "b.save", path + "/autosave" + _base + ".save" };
	}

	public static bool SaveExists()
	{
		for (int i = 0; i < MAX_BASES; i++)
		{
			if (File.Exists(BaseFiles(i)[0]) || File.Exists(BaseFiles(i)[1]))
			{
				return true;
			}
		}

		return false;
	}

	public static void ClearBases()
	{
		File.Delete(Application.persistentDataPath + ResourceShipmentManager.SAVE_FILE);
		for (int i = 0; i < MAX_BASES; i++)
		{
			foreach (string file in BaseFiles(i))
			{
				if (File.Exists(file))
				{
					File.Delete(file);
				}
			}
		}
	}
}
