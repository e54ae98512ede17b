/*
 * Drives to a given world position and cell with a width-by-length footprint, and finishes as soon
 * as Drive reports arrival. Save appends width, length, position and the debris flag after the
 * base fields, and Load reads them in that order.
 */
using UnityEngine;
using System.IO;

/// <summary>
/// Drives the rover to a cell.
/// </summary>
public class RoverMoveToPointAction : RoverAction
{
    private int width, length;
    /// <summary>
    /// World target handed to the PathFollower; arrival is checked against the cell instead.
    /// </summary>
    private Vector3 position;
    private bool isClearingDebris;

    public RoverMoveToPointAction(int _roverIndex, int _width, int _length, Vector2 _cell, Vector3 _position, bool _isClearingDebris) : base(_roverIndex, _cell)
    {
        width = _width;
        length = _length;
        position = _position;
        isClearingDebris = _isClearingDebris;
    }

    protected override bool Step(ref float _deltaTime, bool _offline)
    {
        return Drive(ref _deltaTime, _offline, position, cell, isClearingDebris, width, length);
    }

    public override float GetRemainingTime()
    {
        return GetDriveTime(position);
    }

    public override void Save(BinaryWriter _writer)
    {
        base.Save(_writer);
        _writer.Write(width);
        _writer.Write(length);
        _writer.Write(position.x);
        _writer.Write(position.y);
        _writer.Write(position.z);
        _writer.Write(isClearingDebris);
    }

    public override void Load(BinaryReader _reader)
    {
        base.Load(_reader);
        width = _reader.ReadInt32();
        length = _reader.ReadInt32();
        position = new Vector3(_reader.ReadSingle(), _reader.ReadSingle(), _reader.ReadSingle());
        isClearingDebris = _reader.ReadBoolean();
    }
}
