// Stand-in for Unity's GameObject, Component and Behaviour: a list of components on a
// Transform hierarchy, activation with the engine's life-cycle calls, and component look-ups
// that also find interfaces.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal bool keepOnLoad;
        Transform ownTransform;

        /// <summary>
        /// Any string is stored in this public field. Unity throws when the assigned tag is not
        /// defined in the project.
        /// </summary>
        public string tag = "Untagged";
        /// <summary>
        /// Any int is stored here. Unity rejects a layer outside 0 to 31 with an error.
        /// </summary>
        public int layer;

        public GameObject() : this("New Game Object") { }

        public GameObject(string _name) : this(_name, false) { }

        public GameObject(string _name, params Type[] _components) : this(_name, _components.Length > 0 && typeof(RectTransform).IsAssignableFrom(_components[0]))
        {
            foreach (Type type in _components)
            {
                if (!typeof(Transform).IsAssignableFrom(type))
                {
                    AddComponent(type);
                }
            }
        }

        internal GameObject(string _name, bool _rect)
        {
            name = _name;
            ownTransform = _rect ? new RectTransform() : new Transform();
            ownTransform.gameObject = this;
            components.Add(ownTransform);
            Engine.Register(this);
        }

        public Transform transform
        {
            get { return ownTransform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return activeSelfFlag; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || !activeSelfFlag)
                {
                    return false;
                }
                Transform parent = ownTransform.parent;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool _value)
        {
            if (activeSelfFlag == _value)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            activeSelfFlag = _value;
            bool isActive = activeInHierarchy;
            if (!wasActive && isActive)
            {
                Engine.Activated(this);
            }
            else if (wasActive && !isActive)
            {
                Engine.Deactivated(this);
            }
        }

        // COMPONENTS ==========================================================================================
        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type _type)
        {
            if (_type == typeof(RectTransform) && !(ownTransform is RectTransform))
            {
                RectTransform rect = new RectTransform();
                rect.CopyFrom(ownTransform);
                components[0] = rect;
                ownTransform = rect;
                rect.gameObject = this;
                return rect;
            }
            Component component = (Component)Activator.CreateInstance(_type, true);
            component.gameObject = this;
            components.Add(component);
            Engine.ComponentAdded(component);
            return component;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type _type)
        {
            foreach (Component c in components)
            {
                if (!c.destroyed && _type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public Component GetComponent(string _typeName)
        {
            foreach (Component c in components)
            {
                if (!c.destroyed && c.GetType().Name == _typeName)
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component c in components)
            {
                if (!c.destroyed && c is T t)
                {
                    found.Add(t);
                }
            }
            return found.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool _includeInactive)
        {
            T[] all = GetComponentsInChildren<T>(_includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool _includeInactive)
        {
            List<T> found = new List<T>();
            CollectInChildren(this, found, _includeInactive);
            return found.ToArray();
        }

        static void CollectInChildren<T>(GameObject _go, List<T> _found, bool _includeInactive)
        {
            if (!_includeInactive && !_go.activeInHierarchy)
            {
                return;
            }
            _found.AddRange(_go.GetComponents<T>());
            foreach (Transform child in _go.transform.children)
            {
                CollectInChildren(child.gameObject, _found, _includeInactive);
            }
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = ownTransform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default(T);
        }

        public void SendMessage(string _method)
        {
            foreach (Component c in components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    Engine.CallByName(mb, _method);
                }
            }
        }

        public void SendMessage(string _method, object _value)
        {
            foreach (Component c in components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    Engine.CallByName(mb, _method, _value);
                }
            }
        }

        public static GameObject Find(string _name)
        {
            if (_name.Contains("/"))
            {
                string[] parts = _name.Trim('/').Split('/');
                foreach (GameObject go in Engine.AllObjects())
                {
                    if (go.activeInHierarchy && go.transform.parent == null && go.name == parts[0])
                    {
                        Transform found = go.transform.Find(string.Join("/", parts, 1, parts.Length - 1));
                        if (parts.Length == 1)
                        {
                            return go;
                        }
                        if (found != null && found.gameObject.activeInHierarchy)
                        {
                            return found.gameObject;
                        }
                    }
                }
                return null;
            }
            foreach (GameObject go in Engine.AllObjects())
            {
                if (go.name == _name && go.activeInHierarchy)
                {
                    return go;
                }
            }
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject
        {
            get { return owner; }
            internal set { owner = value; }
        }

        public Transform transform
        {
            get { return owner.transform; }
        }

        public override string name
        {
            get { return owner != null ? owner.name : base.name; }
            set
            {
                if (owner != null)
                {
                    owner.name = value;
                }
            }
        }

        public string tag
        {
            get { return owner.tag; }
            set { owner.tag = value; }
        }

        public T GetComponent<T>()
        {
            return owner.GetComponent<T>();
        }

        public Component GetComponent(Type _type)
        {
            return owner.GetComponent(_type);
        }

        public Component GetComponent(string _typeName)
        {
            return owner.GetComponent(_typeName);
        }

        public T[] GetComponents<T>()
        {
            return owner.GetComponents<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return owner.GetComponentInChildren<T>();
        }

        public T GetComponentInChildren<T>(bool _includeInactive)
        {
            return owner.GetComponentInChildren<T>(_includeInactive);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return owner.GetComponentsInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>(bool _includeInactive)
        {
            return owner.GetComponentsInChildren<T>(_includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return owner.GetComponentInParent<T>();
        }

        public void SendMessage(string _method)
        {
            owner.SendMessage(_method);
        }

        public void SendMessage(string _method, object _value)
        {
            owner.SendMessage(_method, _value);
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;

        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (enabledFlag == value)
                {
                    return;
                }
                enabledFlag = value;
                if (this is MonoBehaviour mb && owner != null && owner.activeInHierarchy && mb.awoken)
                {
                    Engine.CallByName(mb, value ? "OnEnable" : "OnDisable");
                }
            }
        }

        public bool isActiveAndEnabled
        {
            get { return enabledFlag && owner != null && owner.activeInHierarchy; }
        }
    }
}
