// Stand-in for Unity's events: runtime listeners, and persistent calls (a target and a method
// name, as a scene wires a button) that Instantiate carries over to the clone.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 _arg0);
    public delegate void UnityAction<T0, T1>(T0 _arg0, T1 _arg1);

    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string method;
        public object argument;
    }

    [Serializable]
    public class UnityEventBase
    {
        public List<PersistentCall> persistentCalls = new List<PersistentCall>();

        /// <summary>Wires a call as the scene does: the method of a component, with an optional fixed argument.</summary>
        public void AddPersistentListener(Object _target, string _method, object _argument = null)
        {
            persistentCalls.Add(new PersistentCall { target = _target, method = _method, argument = _argument });
        }

        protected void InvokePersistent(object[] _dynamicArgs)
        {
            foreach (PersistentCall call in persistentCalls.ToArray())
            {
                // Persistent calls whose target is not a MonoBehaviour, such as a GameObject, are
                // skipped in this stub, unlike Unity, which can call methods on any object target.
                MonoBehaviour mb = call.target as MonoBehaviour;
                if (mb == null)
                {
                    continue;
                }
                if (call.argument != null)
                {
                    Engine.CallByName(mb, call.method, call.argument);
                }
                else
                {
                    Engine.CallByName(mb, call.method, _dynamicArgs);
                }
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        [NonSerialized]
        List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction _call)
        {
            (listeners ??= new List<UnityAction>()).Add(_call);
        }

        public void Invoke()
        {
            InvokePersistent(new object[0]);
            if (listeners != null)
            {
                foreach (UnityAction call in listeners.ToArray())
                {
                    call();
                }
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized]
        List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> _call)
        {
            (listeners ??= new List<UnityAction<T0>>()).Add(_call);
        }

        public void Invoke(T0 _arg0)
        {
            InvokePersistent(new object[] { _arg0 });
            if (listeners != null)
            {
                foreach (UnityAction<T0> call in listeners.ToArray())
                {
                    call(_arg0);
                }
            }
        }
    }
}
