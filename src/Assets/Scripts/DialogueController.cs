/*
 * Parses the conversation list once from the XML asset (root element Conversations) and finds
 * conversations by name. ShowConversation starts a conversation or queues it behind the running
 * one. NextLine advances, and after the last line it closes the box, runs that conversation's
 * callback and starts the next queued one. An instruction shows the first line of the conversation
 * with that name, or the name itself.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Plays the named conversations of the Conversations data file one line at a time (the player taps NextLine),
/// queueing any that come while one plays, and shows single-line instructions.
/// </summary>
public class DialogueController : MonoBehaviour
{
	public TextAsset conversationFile;

	// OVERLAY DISPLAYS ========================================================================================
	public GameObject dialogueDisplay;
	public Text speakerLabel;
	public Text lineLabel;
	public GameObject instructDisplay;
	public Text instructLabel;

	// MISC DATA ===============================================================================================
	private DialogueConversation[] conversations;
	private DialogueConversation activeConversation;
	private System.Action activeCallback;
	private int activeLine;
	private Queue<KeyValuePair<DialogueConversation, System.Action>> queued = new Queue<KeyValuePair<DialogueConversation, System.Action>>();
	private LanguageManager languageManager;



	void Awake()
	{
		// Skipped if a conversation is already active, so its box is not hidden.
		if (activeConversation == null)
		{
			dialogueDisplay.SetActive(false);
			instructDisplay.SetActive(false);
		}
	}

	private void Initialize()
	{
		if (conversations == null)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(DialogueConversation[]), new XmlRootAttribute("Conversations"));
			XmlReaderSettings settings = new XmlReaderSettings();
			// DTDs are prohibited and no resolver is set, so the reader loads no external entities
			// or documents.
			settings.DtdProcessing = DtdProcessing.Prohibit;
			settings.XmlResolver = null;
			using (MemoryStream stream = new MemoryStream(conversationFile.bytes))
			using (XmlReader reader = XmlReader.Create(stream, settings))
			{
				conversations = serializer.Deserialize(reader) as DialogueConversation[];
			}
		}
		if (languageManager == null)
		{
			languageManager = FindObjectOfType<LanguageManager>();
		}
	}



	// CONVERSATIONS ===========================================================================================
	public void ShowConversation(string _name, System.Action _onFinished = null)
	{
		DialogueConversation conversation = Find(_name);
		// A missing or empty conversation still calls the callback at once, so code waiting on it
		// goes on.
		if (conversation == null || conversation.lines == null || conversation.lines.Length == 0)
		{
			Debug.LogWarning("DialogueController: no conversation named " + _name);
			if (_onFinished != null)
			{
				_onFinished();
			}
			return;
		}

		if (activeConversation != null)
		{
			// Queued in arrival order, each with its own callback.
			queued.Enqueue(new KeyValuePair<DialogueConversation, System.Action>(conversation, _onFinished));
			return;
		}

		activeConversation = conversation;
		activeCallback = _onFinished;
		activeLine = 0;
		dialogueDisplay.SetActive(true);
		ShowLine();
	}

	public void NextLine()
	{
		if (activeConversation == null)
		{
			return;
		}

		activeLine++;
		if (activeLine < activeConversation.lines.Length)
		{
			ShowLine();
			return;
		}

		// State is cleared before the callback runs, so the callback can start a new conversation
		// at once.
		System.Action callback = activeCallback;
		activeConversation = null;
		activeCallback = null;
		dialogueDisplay.SetActive(false);
		if (callback != null)
		{
			callback();
		}

		// If the callback started a conversation, that one plays first and the queue waits.
		if (activeConversation == null && queued.Count > 0)
		{
			KeyValuePair<DialogueConversation, System.Action> next = queued.Dequeue();
			// Found again by name; when names repeat, the first conversation with that name plays.
			ShowConversation(next.Key.name, next.Value);
		}
	}

	public bool IsConversationRunning()
	{
		return activeConversation != null;
	}

	public void ShowInstruct(string _name)
	{
		DialogueConversation conversation = Find(_name);
		// With no such conversation or no lines, the name itself is shown.
		instructLabel.text = (conversation == null || conversation.lines == null || conversation.lines.Length == 0) ? _name : GetText(conversation.lines[0]);
		instructDisplay.SetActive(true);
	}

	public void HideInstruct()
	{
		instructDisplay.SetActive(false);
	}



	// MISC METHODS ============================================================================================
	private DialogueConversation Find(string _name)
	{
		Initialize();
		for (int i = 0; i < conversations.Length; i++)
		{
			if (conversations[i].name == _name)
			{
				return conversations[i];
			}
		}
		return null;
	}

	private string GetText(DialogueLine _line)
	{
		// French only when a LanguageManager was found and reports French; English otherwise.
		return (languageManager != null && languageManager.IsFrench()) ? _line.text_FR : _line.text;
	}

	private void ShowLine()
	{
		DialogueLine line = activeConversation.lines[activeLine];
		speakerLabel.text = line.speaker;
		lineLabel.text = GetText(line);
	}
}
