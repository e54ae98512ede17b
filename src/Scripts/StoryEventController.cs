/*
 * Base class for story events. IsReady and IsFinished return false here, so an event starts or
 * ends only through an override. OnStart finds the DialogueController when none is set and shows
 * startConvo only when asked to; Save and Load write nothing.
 */
using System.IO;
using UnityEngine;

/// <summary>
/// One story event. StoryEventManager starts it once IsReady, and finishes it once IsFinished.
/// </summary>
public class StoryEventController : MonoBehaviour
{
	public string startConvo;
	public string endConvo;
	public int populationToStart;

	[HideInInspector]
	public DialogueController dialogueController;



	public virtual void OnStart(bool _startStory)
	{
		if (dialogueController == null)
		{
			dialogueController = FindObjectOfType<DialogueController>();
		}

		if (_startStory)
		{
			dialogueController.ShowConversation(startConvo, null);
		}
	}

	public virtual void OnFinish()
	{
	}

	public virtual bool IsReady()
	{
		return false;
	}

	public virtual bool IsFinished()
	{
		return false;
	}

	public virtual void Save(BinaryWriter _writer)
	{
	}

	public virtual void Load(BinaryReader _reader)
	{
	}
}
