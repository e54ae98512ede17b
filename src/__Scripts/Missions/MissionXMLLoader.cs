/*
 * Turns the bytes of a mission XML file into an object holding its phase groups, which
 * XmlSerializer reads through a reader that refuses DTDs and fetches no outside resources.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

[XmlRootAttribute("MissionFactory")]
public class MissionXMLLoader {

	public static string MISSION_DATA_PATH = "Assets/_PelbeBex/Data/Missions.xml";

	[XmlArray("Missions"), XmlArrayItem("MissionPhaseGroup")]
	public MissionPhaseGroup[] groups;

	public MissionXMLLoader() {
		groups = new MissionPhaseGroup[0];
	}

	private static XmlReaderSettings CreateReaderSettings() {
		XmlReaderSettings settings = new XmlReaderSettings();
		settings.DtdProcessing = DtdProcessing.Prohibit;
		settings.XmlResolver = null;
		return settings;
	}

	public static MissionXMLLoader Load(byte[] _fileBytes) {
		XmlSerializer serializer = new XmlSerializer(typeof(MissionXMLLoader));
		using(MemoryStream stream = new MemoryStream(_fileBytes))
		using(XmlReader reader = XmlReader.Create(stream, CreateReaderSettings())) {
			// Input that is not well-formed XML, or that carries a DTD, makes Deserialize throw
			// InvalidOperationException rather than return null.
			return serializer.Deserialize(reader) as MissionXMLLoader;
		}
	}
}
