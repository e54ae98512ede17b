/*
 * Keeps one player-wide flag, whether ads were removed, as a single boolean written by
 * BinaryWriter to globalEvents.save under persistentDataPath. HasRemovedAds reloads the file on
 * every call, so it reports what is on disk, and a missing file means false. SetAdsRemoved
 * rewrites the whole file; ClearData deletes it and resets the flag.
 */
using UnityEngine;
using System.IO;

/// <summary>
/// Data that belongs to the player rather than to one base, kept in globalEvents.save.
/// </summary>
public class GlobalEventManager : MonoBehaviour
{
    // MISC DATA ===============================================================================================
    private static bool adsRemoved;



    void Start()
    {
        Initialize();
    }



    // SAVE / LOAD =============================================================================================
    static string FilePath()
    {
        return Application.persistentDataPath + "/globalEvents.save";
    }

    public static bool SaveExists()
    {
        return File.Exists(FilePath());
    }

    static void Load()
    {
        // Reset first so that a missing file yields false rather than an earlier value.
        adsRemoved = false;

        if (SaveExists())
        {
            using (BinaryReader reader = new BinaryReader(File.OpenRead(FilePath())))
            {
                adsRemoved = reader.ReadBoolean();
            }
        }
    }

    static void Save()
    {
        using (BinaryWriter writer = new BinaryWriter(File.Create(FilePath())))
        {
            writer.Write(adsRemoved);
        }
    }

    public void Initialize()
    {
        Load();
    }

    public static void ClearData()
    {
        if (SaveExists())
        {
            File.Delete(FilePath());
        }

        adsRemoved = false;
    }



    // MISC METHODS ============================================================================================
    public static bool HasRemovedAds()
    {
        Load();
        return adsRemoved;
    }

    public static void SetAdsRemoved(bool _removed)
    {
        adsRemoved = _removed;
        Save();
    }
}
