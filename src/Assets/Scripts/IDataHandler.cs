/*
 * Contract for objects that initialise, reset, and binary-save and load their state.
 */
using UnityEngine;
using System.IO;

public interface IDataHandler
{
    void InitializeValues();
    void Save( BinaryWriter _writer );
    void Load(BinaryReader _reader);

    void Reset();
}
