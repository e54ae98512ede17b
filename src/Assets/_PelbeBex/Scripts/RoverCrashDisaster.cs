/*
 * Crashes rovers on request or at random. Both entry points check CanCrash first, and
 * CheckIfHappened rolls crashChance once per call. No state is kept, so Save and Load do nothing.
 */
using System.IO;
using UnityEngine;

/// <summary>
/// A rover out on a job can flip over. RoverController.Crash() then waits crash_windowToRescue for a rescue.
/// </summary>
public class RoverCrashDisaster : MonoBehaviour, IDisaster
{
    public float crashChance;

    private bool CanCrash(RoverController _rover)
    {
        // Only a rover on a job whose crash display is not already showing, and that is neither
        // recalling nor upgrading, can crash.
        return _rover.IsTasking() && !_rover.crashDisplay.activeSelf && !_rover.IsRecalling() && !_rover.IsUpgrading();
    }

    public bool StartIfAble(Object _controller)
    {
        RoverController rover = (RoverController)_controller;
        if (CanCrash(rover))
        {
            rover.Crash();
            return true;
        }

        return false;
    }

    public bool CheckIfHappened(Object _controller, bool _startIfHappened = true)
    {
        RoverController rover = (RoverController)_controller;
        // A crashChance of 0 never hits. With _startIfHappened false a hit is only reported, and
        // the rover is not crashed.
        if (CanCrash(rover) && Random.Range(0.0f, 1.0f) < crashChance)
        {
            if (_startIfHappened)
            {
                rover.Crash();
            }

            return true;
        }

        return false;
    }

    public void Save(BinaryWriter _writer)
    {

    }

    public void Load(BinaryReader _reader)
    {

    }
}
