/*
 * Reads and writes the full list of building definitions as XML through XmlSerializer. The root
 * element is BuildingFactory, with an updateRevision attribute and a Buildings array of
 * BuildingData items. Save and Load each come in a byte-array form and a file-path form, and both
 * loads use the same restricted reader settings. AddBuilding and RemoveBuilding change the list by
 * copying it into a new array.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Text;

[XmlRootAttribute("BuildingFactory")]
public class BuildingXMLLoader {

	public static string BUILDING_DATA_PATH = "Assets/_PelbeBex/Data/Buildings.xml";

	[XmlAttribute]
	public int updateRevision;

	[XmlArray("Buildings"), XmlArrayItem("BuildingData")]
	public BuildingData[] data;

	/// <summary>
	/// XmlSerializer needs this public parameterless constructor, and a new instance starts with
	/// one empty entry.
	/// </summary>
	public BuildingXMLLoader() {
		data = new BuildingData[1];
		data[0] = new BuildingData();
	}

	private static XmlReaderSettings CreateReaderSettings() {
		XmlReaderSettings settings = new XmlReaderSettings();
		// Documents that carry a DTD are rejected, and no external resources are resolved.
		settings.DtdProcessing = DtdProcessing.Prohibit;
		settings.XmlResolver = null;
		return settings;
	}

	public byte[] Save() {
		XmlSerializer serializer = new XmlSerializer(typeof(BuildingXMLLoader));
		using(MemoryStream stream = new MemoryStream()) {
			serializer.Serialize(stream, this);
			return stream.ToArray();
		}
	}

	public static BuildingXMLLoader Load(byte[] _bytes) {
		XmlSerializer serializer = new XmlSerializer(typeof(BuildingXMLLoader));
		using(MemoryStream stream = new MemoryStream(_bytes))
		using(XmlReader reader = XmlReader.Create(stream, CreateReaderSettings())) {
			// The as cast yields null rather than throwing if the result is not a
			// BuildingXMLLoader.
			return serializer.Deserialize(reader) as BuildingXMLLoader;
		}
	}

	public void Save(string _path) {
		XmlSerializer serializer = new XmlSerializer(typeof(BuildingXMLLoader));
		Encoding enc = Encoding.GetEncoding("UTF-8");
		// Passing append as false overwrites any existing file.
		using (StreamWriter stream = new StreamWriter(_path, false, enc)) {
			serializer.Serialize(stream, this);
		}
	}

	public static BuildingXMLLoader Load(string _path) {
		XmlSerializer serializer = new XmlSerializer(typeof(BuildingXMLLoader));
		using (FileStream stream = new FileStream(_path, FileMode.Open))
		using (XmlReader reader = XmlReader.Create(stream, CreateReaderSettings())) {
			return serializer.Deserialize(reader) as BuildingXMLLoader;
		}
	}

	public void AddBuilding() {
		BuildingData[] old = data;
		data = new BuildingData[data.Length + 1];
		for(int i = 0; i < old.Length; i++) {
			data[i] = old[i];
		}
		data[data.Length - 1] = new BuildingData();
	}

	public void RemoveBuilding(int _index) {
		// Never removes the last entry, so the array always keeps at least one.
		if(data.Length > 1) {
			BuildingData[] old = data;
			data = new BuildingData[data.Length - 1];
			int j = 0;
			for(int i = 0; i < old.Length; i++) {
				if(i != _index) {
					data[j++] = old[i];
				}
			}
		}
	}
}
