/*
 * Defines the journal XML format and works with it. The format is a JournalEntries root with an
 * updateRevisionNumber attribute and an Entries list of JournalData records. The class can
 * serialize to and from bytes or files with XmlSerializer. It also offers list-editing helpers
 * that insert, remove and reorder records. Each edit ends with CalculateIndices, so every record's
 * index matches its array position.
 */
using System.IO;
using System.Text;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// One journal record with English and French text. Its index is its position, set by
/// CalculateIndices.
/// </summary>
[System.Serializable]
public class JournalData
{
    public int index;
    public string title;
    public string title_FR;
    public string body;
    public string body_FR;
}

[XmlRoot("JournalEntries")]
public class JournalXMLLoader
{
    [XmlAttribute]
    public int updateRevisionNumber;

    [XmlArray("Entries"), XmlArrayItem("JournalData")]
    public JournalData[] data;

    /// <summary>
    /// Starts with one blank record so a new file is never empty.
    /// </summary>
    public JournalXMLLoader()
    {
        data = new JournalData[1];
        data[0] = new JournalData();
    }

    /// <summary>
    /// Path relative to the project for the journal data file.
    /// </summary>
    public static string JOURNAL_DATA_PATH = "Assets/_PelbeBex/Data/Journals.xml";

    public byte[] Save()
    {
        XmlSerializer serializer = new XmlSerializer(typeof(JournalXMLLoader));
        using (MemoryStream stream = new MemoryStream())
        {
            // The stream is turned into an array before the using block disposes it.
            serializer.Serialize(stream, this);
            return stream.ToArray();
        }
    }

    public static JournalXMLLoader Load(byte[] _fileBytes)
    {
        XmlSerializer serializer = new XmlSerializer(typeof(JournalXMLLoader));
        using (MemoryStream stream = new MemoryStream(_fileBytes))
        {
            return serializer.Deserialize(stream) as JournalXMLLoader;
        }
    }

    public void Save(string _path)
    {
        XmlSerializer serializer = new XmlSerializer(typeof(JournalXMLLoader));
        Encoding encoding = Encoding.GetEncoding("UTF-8");
        // Passing false to the StreamWriter overwrites any existing file, and the text is written
        // as UTF-8.
        using (StreamWriter stream = new StreamWriter(_path, false, encoding))
        {
            serializer.Serialize(stream, this);
        }
    }

    public static JournalXMLLoader Load(string _path)
    {
        XmlSerializer serializer = new XmlSerializer(typeof(JournalXMLLoader));
        // FileMode.Open requires the file to exist already.
        using (FileStream stream = new FileStream(_path, FileMode.Open))
        {
            return serializer.Deserialize(stream) as JournalXMLLoader;
        }
    }

    /// <summary>
    /// Inserts a blank record at _index and shifts later records up by one. Example: [A,B,C] with
    /// _index 1 becomes [A,new,B,C]. If _index is at or past the old length, the blank record lands
    /// at the end.
    /// </summary>
    public void AddEntry(int _index)
    {
        JournalData[] temp = data;
        data = new JournalData[data.Length + 1];

        int index = 0;
        for (int i = 0; i < data.Length; i++)
        {
            if (i != _index && index < temp.Length)
            {
                data[i] = temp[index];
                index++;
            }
            else
            {
                data[i] = new JournalData();
            }
        }

        CalculateIndices();
    }

    public void RemoveEntry(int _index)
    {
        // At least one record is always kept.
        if (data.Length > 1)
        {
            JournalData[] temp = data;
            data = new JournalData[data.Length - 1];
            int index = 0;
            for (int i = 0; i < temp.Length; i++)
            {
                if (i != _index)
                {
                    data[index] = temp[i];
                    index++;
                }
            }

            CalculateIndices();
        }
    }

    public void CalculateIndices()
    {
        for (int i = 0; i < data.Length; i++)
        {
            data[i].index = i;
        }
    }

    public void DecreaseIndex(int _curIndex)
    {
        // Swaps the record with the one before it, so the record moves one place toward the front.
        // Index 0 cannot move up.
        if (_curIndex > 0 && _curIndex < data.Length)
        {
            JournalData temp = data[_curIndex];
            data[_curIndex] = data[_curIndex - 1];
            data[_curIndex - 1] = temp;

            CalculateIndices();
        }
    }

    public void IncreaseIndex(int _curIndex)
    {
        // Swaps the record with the one after it. The last record cannot move down.
        if (_curIndex >= 0 && _curIndex < data.Length - 1)
        {
            JournalData temp = data[_curIndex];
            data[_curIndex] = data[_curIndex + 1];
            data[_curIndex + 1] = temp;

            CalculateIndices();
        }
    }
}
