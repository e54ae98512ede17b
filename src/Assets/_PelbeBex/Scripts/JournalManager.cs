/*
 * Holds the journal entries and their lock and read states. It builds them on first use from
 * journal XML: the data comes from Utility.LoadXMLBytesFromUpdate when a data.save file exists,
 * and from the bundled xmlFile otherwise. Every entry starts LOCKED. UnlockEntry moves an entry to
 * UNREAD and queues an unlock message. Save and Load keep only the state of each entry, by
 * position. Scene-dependent references are looked up again on every scene load.
 */
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

public class JournalManager : MonoBehaviour, IDataHandler
{
    public TextAsset xmlFile;
    public Sprite unlockIcon;

    [HideInInspector]
    public JournalEntry[] entries;

    private int unreadCount;

    private bool isInitialized;
    private UnlockDisplayController unlockDisplay;
    private LanguageManager languageManager;
    private DynamicTranslationController translator;

    // Use this for initialization
    private void Start()
    {
        Initialize();
    }

    // Update is called once per frame
    private void Update()
    {

    }

    /// <summary>
    /// Registered in Initialize. It refreshes the references that belong to the newly loaded scene.
    /// </summary>
    private void OnLevelLoaded(Scene _scene, LoadSceneMode _mode)
    {
        unlockDisplay = FindObjectOfType<UnlockDisplayController>();
        languageManager = FindObjectOfType<LanguageManager>();
    }

    private void OnDestroy()
    {
        // The handler is only added in Initialize, so it is removed only when that has happened.
        if (isInitialized)
        {
            SceneManager.sceneLoaded -= OnLevelLoaded;
        }
    }

    private void Initialize()
    {
        if (!isInitialized)
        {
            SceneManager.sceneLoaded += OnLevelLoaded;
            JournalXMLLoader xmlData = null;
            if (File.Exists(Application.persistentDataPath + "/data.save"))
            {
                xmlData = JournalXMLLoader.Load(Utility.LoadXMLBytesFromUpdate(3));
            }
            else
            {
                xmlData = JournalXMLLoader.Load(xmlFile.bytes);
            }

            entries = new JournalEntry[xmlData.data.Length];
            for (int i = 0; i < entries.Length; i++)
            {
                entries[i] = new JournalEntry();
                entries[i].SetData(xmlData.data[i]);
                // Saved states are applied afterwards by Load; entries not covered by the save
                // stay LOCKED.
                entries[i].state = JournalState.LOCKED;
            }

            unlockDisplay = FindObjectOfType<UnlockDisplayController>();
            languageManager = FindObjectOfType<LanguageManager>();
            translator = GetComponent<DynamicTranslationController>();
            isInitialized = true;
        }
    }

    public int GetNumUnread()
    {
        int unread = 0;
        for (int i = 0; i < entries.Length; i++)
        {
            if (entries[i].state == JournalState.UNREAD)
            {
                unread++;
            }
        }

        return unread;
    }

    public int GetNumUnlocked()
    {
        int numUnlocked = 0;
        for (int i = 0; i < entries.Length; i++)
        {
            if (entries[i].state != JournalState.LOCKED)
            {
                numUnlocked++;
            }
        }

        return numUnlocked;
    }

    /// <summary>
    /// Returns only the entries that are not LOCKED, in their original order. The array is sized in
    /// advance by GetNumUnlocked.
    /// </summary>
    public JournalEntry[] GetEntries()
    {
        JournalEntry[] retVal = new JournalEntry[GetNumUnlocked()];
        int index = 0;
        for (int i = 0; i < entries.Length; i++)
        {
            if (entries[i].state != JournalState.LOCKED)
            {
                retVal[index++] = entries[i];
            }
        }

        return retVal;
    }

    public void MarkEntryRead(int _index)
    {
        entries[_index].state = JournalState.READ;

        if (GoogleAnalyticsV4.instance != null)
        {
            GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder().SetEventCategory("Journal").SetEventAction("Read").SetEventValue(_index));
        }
    }

    public void UnlockEntry(int _index)
    {
        // Only a LOCKED entry changes, so unlocking an entry twice does not queue a second
        // message. Indices past the end are ignored.
        if (_index < entries.Length && entries[_index].state == JournalState.LOCKED)
        {
            entries[_index].state = JournalState.UNREAD;
            string unlocked = translator.GetText("unlocked").ToLower();
            // The message reads as the translated "journal", the 1-based number, the title in the
            // current language, and the lowercased "unlocked" text.
            unlockDisplay.QueueUnlock(translator.GetText("journal") + " " + (_index + 1) + ": " + entries[_index].GetTitle(languageManager.IsFrench()) + " " + unlocked, translator.GetText("comm_prompt"), unlockIcon);

            if (GoogleAnalyticsV4.instance != null)
            {
                GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder().SetEventCategory("Journal").SetEventAction("Unlocked").SetEventValue(_index));
            }
        }
    }

    public void InitializeValues()
    {

    }

    public void Save(BinaryWriter _writer)
    {
        // The length is written first, so Load knows how many states follow.
        _writer.Write(entries.Length);
        for (int i = 0; i < entries.Length; i++)
        {
            _writer.Write((int)entries[i].state);
        }
    }

    public void Load(BinaryReader _reader)
    {
        Initialize();
        // All saved states are read so the stream stays aligned. States beyond the current entry
        // count are dropped, and entries past the saved count keep their LOCKED default.
        int count = _reader.ReadInt32();
        for (int i = 0; i < count; i++)
        {
            int state = _reader.ReadInt32();
            if (i < entries.Length)
            {
                entries[i].state = (JournalState)state;
            }
        }
    }

    public void Reset()
    {
        for (int i = 0; i < entries.Length; i++)
        {
            entries[i].state = JournalState.LOCKED;
        }
    }
}
