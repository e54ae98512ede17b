/*
 * Steps through storyEvents one at a time. Update starts the current event once it is ready. When
 * the event reports finished, Update ends it, moves to the next one and reports one COMPLETE_STORY
 * step to the AchievementManager, if one exists. Nothing runs until InitializeValues or Load has
 * been called.
 */
using System.IO;
using UnityEngine;

/// <summary>
/// Runs the story events in order: starts the next one when it is ready, finishes it when it is done.
/// </summary>
public class StoryEventManager : MonoBehaviour, IDataHandler
{
	public StoryEventController[] storyEvents;

	private int curEvent;
	private bool isEventRunning;
	private bool isInitialized;



	void Update()
	{
		if (!isInitialized || curEvent >= storyEvents.Length)
		{
			return;
		}

		StoryEventController storyEvent = storyEvents[curEvent];
		if (!isEventRunning)
		{
			if (storyEvent.IsReady())
			{
				isEventRunning = true;
				storyEvent.OnStart(true);
			}
		}
		else if (storyEvent.IsFinished())
		{
			storyEvent.OnFinish();
			isEventRunning = false;
			curEvent++;

			AchievementManager achievements = FindObjectOfType<AchievementManager>();
			if (achievements != null)
			{
				achievements.ReportProgress(AchievementType.COMPLETE_STORY, 1);
			}
		}
	}



	// DATA HANDLER ============================================================================================
	public void InitializeValues()
	{
		curEvent = 0;
		isEventRunning = false;
		isInitialized = true;
	}

	public void Save(BinaryWriter _writer)
	{
		_writer.Write(curEvent);
		_writer.Write(isEventRunning);
		// Each event's data follows the two header fields in array order, so adding, removing or
		// reordering events changes the layout that Load expects.
		for (int i = 0; i < storyEvents.Length; i++)
		{
			storyEvents[i].Save(_writer);
		}
	}

	public void Load(BinaryReader _reader)
	{
		curEvent = _reader.ReadInt32();
		isEventRunning = _reader.ReadBoolean();
		for (int i = 0; i < storyEvents.Length; i++)
		{
			storyEvents[i].Load(_reader);
		}
		isInitialized = true;
	}

	public void Reset()
	{
		curEvent = 0;
		isEventRunning = false;
	}
}
