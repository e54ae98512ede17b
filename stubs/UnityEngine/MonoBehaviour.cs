// Stand-in for Unity's MonoBehaviour: coroutines stepped by the frame loop, and Invoke and
// CancelInvoke on scaled time.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        public static void print(object _message)
        {
            Debug.Log(_message);
        }

        // COROUTINES ==========================================================================================
        public Coroutine StartCoroutine(IEnumerator _routine)
        {
            Coroutine coroutine = new Coroutine(this, _routine);
            Engine.coroutines.Add(coroutine);
            coroutine.Advance();
            return coroutine;
        }

        public Coroutine StartCoroutine(string _methodName)
        {
            return StartCoroutine((IEnumerator)Engine.CallByName(this, _methodName));
        }

        public Coroutine StartCoroutine(string _methodName, object _value)
        {
            return StartCoroutine((IEnumerator)Engine.CallByName(this, _methodName, _value));
        }

        public void StopCoroutine(IEnumerator _routine)
        {
            foreach (Coroutine c in Engine.coroutines)
            {
                if (c.owner == this && c.root == _routine)
                {
                    c.done = true;
                }
            }
        }

        public void StopCoroutine(Coroutine _routine)
        {
            if (_routine != null)
            {
                _routine.done = true;
            }
        }

        public void StopCoroutine(string _methodName)
        {
            foreach (Coroutine c in Engine.coroutines)
            {
                if (c.owner == this && c.root.GetType().Name.Contains("<" + _methodName + ">"))
                {
                    c.done = true;
                }
            }
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in Engine.coroutines)
            {
                if (c.owner == this)
                {
                    c.done = true;
                }
            }
        }

        // INVOKE ==============================================================================================
        public void Invoke(string _methodName, float _time)
        {
            Engine.invokes.Add(new Engine.PendingInvoke { owner = this, method = _methodName, time = Time.time + _time });
        }

        public void CancelInvoke()
        {
            Engine.invokes.RemoveAll(i => i.owner == this);
        }

        public void CancelInvoke(string _methodName)
        {
            Engine.invokes.RemoveAll(i => i.owner == this && i.method == _methodName);
        }
    }

    public class YieldInstruction { }

    public class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        object waitingOn;
        float waitUntil;
        bool waitRealtime;

        internal Coroutine(MonoBehaviour _owner, IEnumerator _routine)
        {
            owner = _owner;
            root = _routine;
            stack.Push(_routine);
        }

        bool StillWaiting()
        {
            if (waitingOn is WaitForSeconds)
            {
                return (waitRealtime ? Time.unscaledTime : Time.time) < waitUntil;
            }
            if (waitingOn is Coroutine c)
            {
                return !c.done;
            }
            if (waitingOn is AsyncOperation op)
            {
                return !op.isDone;
            }
            if (waitingOn is CustomYieldInstruction custom)
            {
                return custom.keepWaiting;
            }
            return false;
        }

        internal void Advance()
        {
            if (done)
            {
                return;
            }
            if (waitingOn != null)
            {
                if (StillWaiting())
                {
                    return;
                }
                waitingOn = null;
            }
            while (stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                    done = true;
                    return;
                }
                if (!more)
                {
                    stack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                if (current is WaitForSeconds wait)
                {
                    waitRealtime = wait.realtime;
                    waitUntil = (waitRealtime ? Time.unscaledTime : Time.time) + wait.seconds;
                    waitingOn = wait;
                    if (wait.seconds <= 0f)
                    {
                        waitingOn = null;
                    }
                }
                else if (current is Coroutine || current is AsyncOperation || current is CustomYieldInstruction)
                {
                    waitingOn = current;
                    if (!StillWaiting())
                    {
                        waitingOn = null;
                        continue;
                    }
                }
                return;
            }
            done = true;
        }
    }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        internal bool realtime;

        public WaitForSeconds(float _seconds)
        {
            seconds = _seconds;
        }
    }

    /// <summary>
    /// Derives from WaitForSeconds here, whereas in Unity it is a CustomYieldInstruction; both wait
    /// on unscaled time.
    /// </summary>
    public class WaitForSecondsRealtime : WaitForSeconds
    {
        public WaitForSecondsRealtime(float _seconds) : base(_seconds)
        {
            realtime = true;
        }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public void Reset() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }

        public float progress
        {
            // Only 0 or 1 here; Unity reports intermediate progress while the operation runs.
            get { return isDone ? 1f : 0f; }
        }
    }
}
