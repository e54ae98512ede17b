using System.Xml.Serialization;

/// <summary>
/// One line of a conversation: who says it and what, in English and French.
/// </summary>
[System.Serializable]
public class DialogueLine
{
	public string speaker;
	public string text;
	public string text_FR;
}

/// <summary>
/// A named conversation, as the Conversations data file holds it.
/// </summary>
[System.Serializable]
public class DialogueConversation
{
	public string name;
	[XmlArray("Lines"), XmlArrayItem("DialogueLine")]
	public DialogueLine[] lines;
}
