using System.IO;
using UnityEngine;

/// <summary>
/// A disaster that DisasterManager asks about the buildings, rovers or other controllers of its type.
/// </summary>
public interface IDisaster
{
    bool StartIfAble(Object _controller);
    /// <summary>
    /// With _startIfHappened false, this only reports whether it would have happened.
    /// </summary>
    bool CheckIfHappened(Object _controller, bool _startIfHappened);
    void Save(BinaryWriter _writer);
    void Load(BinaryReader _reader);
}
