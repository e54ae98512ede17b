using UnityEngine;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

/// <summary>
/// Both constructors stay parameterless because XmlSerializer requires it.
/// </summary>
public class SpecialistSkillData {
	public string name;
	public float[] bonuses;
	public int[] trainingTimes;

	public SpecialistSkillData() {
		bonuses = new float[1];
		trainingTimes = new int[1];
	}
}

/// <summary>
/// These XML names define the file format, so renaming them stops existing files from loading.
/// </summary>
[XmlRoot ("SpecialistSkillFactory")]
public class SpecialistSkillXMLLoader {
	[XmlAttribute]
	public int updateRevisionNumber;

	[XmlArray("Skills"), XmlArrayItem("SpecialistSkillData")]
	public SpecialistSkillData[] skills;

	public SpecialistSkillXMLLoader() {
		skills = new SpecialistSkillData[1];
		skills[0] = new SpecialistSkillData();
	}

	public static string SKILL_DATA_PATH = "Assets/_PelbeBex/Data/Skills.xml";

	/// <summary>
	/// Save the data as an XML to a byte array
	/// </summary>
	/// <returns>The XML bytes.</returns>
	public byte[] Save(){
		XmlSerializer serializer = new XmlSerializer(typeof(SpecialistSkillXMLLoader));
		using(MemoryStream stream = new MemoryStream())
		{
			serializer.Serialize(stream, this);
			return stream.ToArray();
		}
	}

	/// <summary>
	/// Loads the SpecialistSkillXMLLoader object as an XML from the byte data
	/// </summary>
	/// <returns>The load.</returns>
	/// <param name="_fileBytes">File bytes.</param>
	public static SpecialistSkillXMLLoader Load(byte[] _fileBytes){
		XmlSerializer serializer = new XmlSerializer(typeof(SpecialistSkillXMLLoader));
		using(MemoryStream stream = new MemoryStream(_fileBytes))
		using(XmlTextReader reader = new XmlTextReader(stream))
		{
			// Stops the reader from fetching external resources the document refers to.
			reader.XmlResolver = null;
			return serializer.Deserialize(reader) as SpecialistSkillXMLLoader;
		}
	}

	/// <summary>
	/// Save the data as an XML
	/// </summary>
	/// <param name="_path"></param>
	public void Save(string _path){
		var serializer = new XmlSerializer(typeof(SpecialistSkillXMLLoader));
		var encoding = System.Text.Encoding.GetEncoding("UTF-8");
		// Passing false overwrites any existing file instead of appending to it.
		using(StreamWriter stream = new StreamWriter(_path, false, encoding))
		{
			serializer.Serialize(stream, this);
		}
	}

	/// <summary>
	/// Loads the SpecialistSkillXMLLoader object as an XML
	/// </summary>
	/// <returns>The load.</returns>
	/// <param name="_path">Path.</param>
	public static SpecialistSkillXMLLoader Load(string _path){
		var serializer = new XmlSerializer(typeof(SpecialistSkillXMLLoader));
		// FileMode.Open throws if the file does not exist.
		using(var stream = new FileStream(_path, FileMode.Open))
		using(XmlTextReader reader = new XmlTextReader(stream))
		{
			reader.XmlResolver = null;
			return serializer.Deserialize(reader) as SpecialistSkillXMLLoader;
		}
	}

	/// <summary>
	/// Addes an empty skill to the end of the list
	/// </summary>
	public void AddEmptySkill(){
		// Make the old collection larger by one element
		SpecialistSkillData[] oldSkills = skills;
		skills = new SpecialistSkillData[skills.Length + 1];
		
		// Copy the old elements into the new collection
		for(int iSpec = 0; iSpec < oldSkills.Length; iSpec++){
			skills[iSpec] = oldSkills[iSpec];
		}
		
		// Add a blank element to the last slot of the new collection
		skills[skills.Length - 1] = new SpecialistSkillData();
	}
	
	/// <summary>
	/// Removes the skill at the provided index
	/// </summary>
	/// <param name="_index"></param>
	public void RemoveSkill(int _index){
		// The last remaining skill is never removed, so skills always keeps at least one entry.
		if(skills.Length > 1){
			// Store the old array
			SpecialistSkillData[] oldSkills = skills;
			
			// Prep and array b/c arrays don't work good to remove elements off
			SpecialistSkillData[] finalArray = new SpecialistSkillData[skills.Length - 1];
			
			// Copy over the elements but skip the one we want to remove
			int j = 0;
			// _index must lie within the array; otherwise nothing is skipped and the copy runs
			// past the smaller array and throws.
			for(int i = 0; i < oldSkills.Length; i++){
				if(i != _index){
					finalArray[j++] = oldSkills[i];
				}
			}
			
			// Store the final array
			skills = finalArray;
		}
	}
}
