/*
 * Holds a rover's actions and runs them in order, front first. Execute advances only the front
 * action, ResolvePassedTime works through as many actions as the given time finishes, and
 * GetRemainingTime adds up what all of them still need. Save writes each action's class name
 * before its data. Load reads that name back, has CreateAction build an action of that class, then
 * lets the action read its own fields.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

/// <summary>
/// A rover's first-in first-out queue of actions; the one at the front runs until it is done.
/// </summary>
public class ActionAgent
{
    private List<RoverAction> actions = new List<RoverAction>();

    public void QueueAction(RoverAction _action)
    {
        actions.Add(_action);
    }

    public void ClearActionQueue()
    {
        if (actions.Count > 0)
        {
            // Only the front action is ever executed, so only it is cancelled; the queued ones are
            // just dropped.
            actions[0].Cancel();
        }
        actions.Clear();
    }

    public bool IsPerformingTask()
    {
        return actions.Count > 0;
    }

    public void Execute(float _deltaTime)
    {
        // One step per call: when the front action reports it is done, it is removed, and the next
        // action first runs on the following call.
        if (actions.Count > 0 && actions[0].Execute(_deltaTime))
        {
            actions.RemoveAt(0);
        }
    }

    public void ResolvePassedTime(ref float _deltaTime)
    {
        // The same time value goes by ref to each action in turn, so one call can finish several
        // actions.
        while (actions.Count > 0 && actions[0].ResolvePassedTime(ref _deltaTime))
        {
            actions.RemoveAt(0);
        }
    }

    public float GetRemainingTime()
    {
        float time = 0;
        for (int i = 0; i < actions.Count; ++i)
        {
            time += actions[i].GetRemainingTime();
        }
        return time;
    }

    public void Save(BinaryWriter _writer)
    {
        _writer.Write(actions.Count);
        for (int i = 0; i < actions.Count; ++i)
        {
            // The short class name is what CreateAction matches on: a renamed action class would
            // come back from a load as a recall.
            _writer.Write(actions[i].GetType().Name);
            actions[i].Save(_writer);
        }
    }

    public void Load(BinaryReader _reader, int _roverIndex)
    {
        actions.Clear();

        int count = _reader.ReadInt32();
        for (int i = 0; i < count; ++i)
        {
            RoverAction action = CreateAction(_reader.ReadString(), _roverIndex);
            action.Load(_reader);
            actions.Add(action);
        }
    }

    private static RoverAction CreateAction(string _type, int _roverIndex)
    {
        switch (_type)
        {
            case "RoverMoveToPointAction":
                return new RoverMoveToPointAction(_roverIndex, 1, 1, Vector2.zero, Vector3.zero, false);
            case "RoverMineAction":
                return new RoverMineAction(_roverIndex, Vector2.zero);
            case "RoverMineDeuteriumAction":
                return new RoverMineDeuteriumAction(_roverIndex, Vector2.zero);
            case "RoverClearDebrisAction":
                return new RoverClearDebrisAction(_roverIndex, Vector2.zero, 0);
            case "RoverRescueAction":
                return new RoverRescueAction(_roverIndex, Vector2.zero, -1);
            default:
                return new RoverRecallAction(_roverIndex);
        }
    }
}
