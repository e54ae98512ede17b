/*
 * Defines the stats for each rover type and a container that XmlSerializer writes and reads as
 * bytes in memory or as a UTF-8 file. RoverManager loads the container from bytes and indexes its
 * data array by rover type. AddRover and RemoveRover grow or shrink that array by one entry.
 */
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Text;

/// <summary>
/// Individual store data used to build rover UI menu.
/// </summary>
public class RoverData
{
	public string name;
	public string name_FR;
	public int metalCost;
	public int silicaCost;
	public string prefabName;
	public float decayRate;
	public float healRate;
	public int maxHealth;
	public float baseMoveSpeed;
	public float baseMineSpeed;
	/// <summary>
	/// The per-level arrays below are indexed by upgrade level; RoverDisplayListItem reads
	/// upgradeTimes at the rover's current level.
	/// </summary>
	public int numUpgradeLevels;
	public float[] moveSpeedValues;
	public float[] mineSpeedValues;
	public int[] cargoSpaceValues;
	public int[] maxSpecialistValues;
	public int[] upgradeMetalCosts;
	public int[] upgradeSilicaCosts;
	public int[] upgradePremiumCosts;
	public float[] upgradeTimes;

	public RoverData()
	{

	}
}

/// <summary>
/// The class that holds all store data - to be serialzed as XML.
/// </summary>
[XmlRoot("RoverFactory")]
public class RoverXMLLoader
{
	[XmlAttribute]
	public int updateRevision;

	[XmlArray("Rovers")]
	[XmlArrayItem("RoverData")]
	public RoverData[] data;

	/// <summary>
	/// Starts with one default entry, and RemoveRover also refuses to go below one entry.
	/// </summary>
	public RoverXMLLoader()
	{
		data = new RoverData[1];
		data[0] = new RoverData();
	}

	public static string ROVER_DATA_PATH = "Assets/_PelbeBex/Data/Rovers.xml";

	public byte[] Save()
	{
		XmlSerializer serializer = new XmlSerializer(typeof(RoverXMLLoader));
		using (MemoryStream stream = new MemoryStream())
		{
			serializer.Serialize(stream, this);
			return stream.ToArray();
		}
	}

	public static RoverXMLLoader Load(byte[] _path)
	{
		XmlSerializer serializer = new XmlSerializer(typeof(RoverXMLLoader));
		using (MemoryStream stream = new MemoryStream(_path))
		{
			return serializer.Deserialize(stream) as RoverXMLLoader;
		}
	}

	public void Save(string _path)
	{
		XmlSerializer serializer = new XmlSerializer(typeof(RoverXMLLoader));

		Encoding encoding = System.Text.Encoding.GetEncoding("UTF-8");
		// The append argument is false, so an existing file is overwritten.
		using (StreamWriter writer = new StreamWriter(_path, false, encoding))
		{
			serializer.Serialize(writer, this);
		}
	}

	public static RoverXMLLoader Load(string _path)
	{
		XmlSerializer serializer = new XmlSerializer(typeof(RoverXMLLoader));
		// FileMode.Open throws if the file does not exist.
		using (FileStream stream = new FileStream(_path, FileMode.Open))
		{
			return serializer.Deserialize(stream) as RoverXMLLoader;
		}
	}

	/// <summary>
	/// Arrays have a fixed length, so the entries are copied into an array one slot longer and a
	/// default entry is added at the end.
	/// </summary>
	public void AddRover()
	{
		RoverData[] temp = data;
		data = new RoverData[data.Length + 1];
		for (int i = 0; i < temp.Length; i++)
		{
			data[i] = temp[i];
		}
		data[data.Length - 1] = new RoverData();
	}

	/// <summary>
	/// Example: with three entries, removing index 1 leaves the former entries 0 and 2, in that
	/// order.
	/// </summary>
	public void RemoveRover(int _index)
	{
		if (data.Length > 1)
		{
			RoverData[] temp = data;
			data = new RoverData[data.Length - 1];
			int curIndex = 0;
			for (int i = 0; i < temp.Length; i++)
			{
				if (i != _index)
				{
					data[curIndex++] = temp[i];
				}
			}
		}
	}
}
