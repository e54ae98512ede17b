using System.IO;
using UnityEngine;

/// <summary>
/// One stage of the tutorial. TutorialController starts and ends the stages in order; each stage polls in
/// Update and calls tutorialController.AdvanceStage() when it is done.
/// </summary>
public class TutorialStageBase : MonoBehaviour
{
	public string[] conversationNames;

	[HideInInspector]
	public TutorialController tutorialController;
	[HideInInspector]
	public ObjectiveOverlayController objectiveController;
	[HideInInspector]
	public bool isFinished;



	public virtual void OnStart(bool _startDialogue = true)
	{
	}

	public virtual void OnEnd()
	{
	}

	public virtual void OnTutorialStarted()
	{
	}

	protected virtual void OnDialogueFinished()
	{
	}

	public virtual void Save(BinaryWriter _writer)
	{
	}

	public virtual void Load(BinaryReader _reader, bool _firstBase)
	{
	}
}
