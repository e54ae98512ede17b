using UnityEngine;
using System.IO;

public abstract class GlobalEventBase
{
    //Called when the event is triggered
    public virtual void OnStart() { }
    //Called when the event is cleared
    public virtual void OnStop() { }

    public abstract void Save(BinaryWriter _writer);
    public abstract void Load(BinaryReader _reader);
    public abstract bool Execute(float _deltaTime);
}
