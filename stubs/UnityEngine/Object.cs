// Stand-in for the Unity engine's Object: names, Destroy at the end of the frame,
// Instantiate by cloning a GameObject tree, FindObjectOfType over active objects, and
// the rule that a destroyed object compares equal to null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int nextId = 1;
        readonly int instanceId = nextId++;
        string objectName = "";
        internal bool destroyed;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        public override string ToString()
        {
            return name + " (" + GetType().Name + ")";
        }

        static bool IsNull(Object _o)
        {
            return ReferenceEquals(_o, null) || _o.destroyed;
        }

        public static bool operator ==(Object _a, Object _b)
        {
            if (IsNull(_a) || IsNull(_b))
            {
                return IsNull(_a) && IsNull(_b);
            }
            return ReferenceEquals(_a, _b);
        }

        public static bool operator !=(Object _a, Object _b)
        {
            return !(_a == _b);
        }

        public override bool Equals(object _other)
        {
            if (_other == null)
            {
                return destroyed;
            }
            return ReferenceEquals(this, _other);
        }

        public override int GetHashCode()
        {
            return instanceId;
        }

        public static implicit operator bool(Object _o)
        {
            return !IsNull(_o);
        }

        // DESTROY =============================================================================================
        public static void Destroy(Object _o)
        {
            Destroy(_o, 0f);
        }

        public static void Destroy(Object _o, float _delay)
        {
            if (IsNull(_o))
            {
                return;
            }
            Engine.QueueDestroy(_o, _delay);
        }

        public static void DestroyImmediate(Object _o)
        {
            if (!IsNull(_o))
            {
                Engine.DestroyNow(_o);
            }
        }

        public static void DontDestroyOnLoad(Object _o)
        {
            GameObject go = _o as GameObject ?? (_o as Component)?.gameObject;
            if (go != null)
            {
                go.transform.root.gameObject.keepOnLoad = true;
            }
        }

        // FIND ================================================================================================
        public static T FindObjectOfType<T>() where T : class
        {
            return (T)(object)FindObjectOfType(typeof(T));
        }

        public static Object FindObjectOfType(Type _type)
        {
            foreach (Object o in Engine.FindActive(_type))
            {
                return o;
            }
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : class
        {
            List<T> found = new List<T>();
            foreach (Object o in Engine.FindActive(typeof(T)))
            {
                found.Add((T)(object)o);
            }
            return found.ToArray();
        }

        public static Object[] FindObjectsOfType(Type _type)
        {
            return new List<Object>(Engine.FindActive(_type)).ToArray();
        }

        // INSTANTIATE =========================================================================================
        public static T Instantiate<T>(T _original) where T : Object
        {
            return (T)Engine.Clone(_original, null);
        }

        public static T Instantiate<T>(T _original, Transform _parent) where T : Object
        {
            return (T)Engine.Clone(_original, _parent);
        }

        public static T Instantiate<T>(T _original, Transform _parent, bool _worldPositionStays) where T : Object
        {
            // The world-position flag is ignored here; in Unity, false keeps the original's local
            // values under the new parent.
            return (T)Engine.Clone(_original, _parent);
        }

        public static T Instantiate<T>(T _original, Vector3 _position, Quaternion _rotation) where T : Object
        {
            T clone = (T)Engine.Clone(_original, null);
            Transform t = clone is GameObject g ? g.transform : (clone as Component)?.transform;
            if (t != null)
            {
                t.position = _position;
                t.rotation = _rotation;
            }
            return clone;
        }

        public static T Instantiate<T>(T _original, Vector3 _position, Quaternion _rotation, Transform _parent) where T : Object
        {
            T clone = Instantiate(_original, _position, _rotation);
            Transform t = clone is GameObject g ? g.transform : (clone as Component)?.transform;
            t?.SetParent(_parent, true);
            return clone;
        }

        public static Object Instantiate(Object _original)
        {
            return Engine.Clone(_original, null);
        }

        public static Object Instantiate(Object _original, Vector3 _position, Quaternion _rotation)
        {
            return Instantiate<Object>(_original, _position, _rotation);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        /// <summary>
        /// The header text is dropped; Unity's attribute keeps it in a public header field, as its
        /// Tooltip and Range attributes keep theirs.
        /// </summary>
        public HeaderAttribute(string _header) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string _tip) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float _min, float _max) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TextAreaAttribute : Attribute
    {
        public TextAreaAttribute() { }
        public TextAreaAttribute(int _min, int _max) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public RequireComponent(Type _type) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ExecuteInEditMode : Attribute { }
}
