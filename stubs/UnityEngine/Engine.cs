// The frame loop of the engine stand-in: it keeps every live GameObject, calls the life-cycle
// methods by name as Unity does (Awake, OnEnable, Start, Update, LateUpdate, OnDisable,
// OnDestroy), steps coroutines and invokes, destroys at the end of the frame, clones for
// Instantiate, fills unset scene fields with blank children, and runs the scene builders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
        static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly List<MonoBehaviour> pendingAwake = new List<MonoBehaviour>();
        static readonly Dictionary<int, Action> sceneBuilders = new Dictionary<int, Action>();
        static readonly Dictionary<int, string> sceneNames = new Dictionary<int, string>();
        static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();
        static int deferDepth;
        static int pendingScene = -1;
        static AsyncOperation pendingOperation;

        /// <summary>Exceptions thrown by game code during frames; logged as Unity does and kept here.</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        internal class PendingInvoke
        {
            public MonoBehaviour owner;
            public string method;
            public float time;
        }

        // SCENES ==============================================================================================
        public static void RegisterScene(int _index, string _name, Action _builder)
        {
            sceneBuilders[_index] = _builder;
            sceneNames[_index] = _name;
        }

        public static int ActiveSceneIndex { get; private set; } = -1;

        internal static string SceneName(int _index)
        {
            string name;
            return sceneNames.TryGetValue(_index, out name) ? name : "Scene" + _index;
        }

        internal static AsyncOperation RequestScene(int _index)
        {
            pendingScene = _index;
            pendingOperation = new AsyncOperation();
            return pendingOperation;
        }

        /// <summary>Loads a scene now: everything not kept is destroyed, then the scene's builder runs.</summary>
        public static void LoadSceneNow(int _index)
        {
            AsyncOperation operation = pendingOperation;
            pendingScene = -1;
            pendingOperation = null;
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.destroyed && go.transform.parent == null && !go.keepOnLoad)
                {
                    DestroyNow(go);
                }
            }
            destroyQueue.RemoveAll(d => d.Key.destroyed);
            ActiveSceneIndex = _index;
            Action builder;
            BeginDefer();
            try
            {
                if (sceneBuilders.TryGetValue(_index, out builder))
                {
                    builder();
                }
            }
            finally
            {
                EndDefer();
            }
            if (operation != null)
            {
                operation.isDone = true;
            }
            SceneManagement.SceneManager.RaiseSceneLoaded(_index);
        }

        /// <summary>Destroys every object and forgets all state; a new game session starts from nothing.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.destroyed && go.transform.parent == null)
                {
                    DestroyNow(go);
                }
            }
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroyQueue.Clear();
            pendingAwake.Clear();
            Exceptions.Clear();
            pendingScene = -1;
            pendingOperation = null;
            deferDepth = 0;
            ActiveSceneIndex = -1;
            Time.Reset();
            Input.Reset();
            SceneManagement.SceneManager.ClearHandlers();
            PlayerPrefs.Reload();
        }

        // FRAMES ==============================================================================================
        public static void RunFrame(float _step)
        {
            // This stub never calls FixedUpdate, unlike Unity, which calls it on behaviours at its
            // fixed time step alongside the frame loop.
            Time.Advance(_step);
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (!mb.started && mb.awoken && mb.isActiveAndEnabled && !mb.destroyed)
                {
                    mb.started = true;
                    CallByName(mb, "Start");
                }
            }
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.started && mb.isActiveAndEnabled && !mb.destroyed)
                {
                    CallByName(mb, "Update");
                }
            }
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy)
                {
                    c.done = true;
                }
                c.Advance();
            }
            coroutines.RemoveAll(c => c.done);
            foreach (PendingInvoke invoke in invokes.ToArray())
            {
                if (invoke.owner.destroyed)
                {
                    invokes.Remove(invoke);
                }
                else if (Time.time >= invoke.time && invokes.Contains(invoke))
                {
                    invokes.Remove(invoke);
                    CallByName(invoke.owner, invoke.method);
                }
            }
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.started && mb.isActiveAndEnabled && !mb.destroyed)
                {
                    CallByName(mb, "LateUpdate");
                }
            }
            EndOfFrame();
        }

        static void EndOfFrame()
        {
            foreach (KeyValuePair<Object, float> pair in destroyQueue.ToArray())
            {
                if (pair.Value <= Time.time)
                {
                    destroyQueue.Remove(pair);
                    if (!pair.Key.destroyed)
                    {
                        DestroyNow(pair.Key);
                    }
                }
            }
            if (pendingScene >= 0)
            {
                LoadSceneNow(pendingScene);
            }
        }

        /// <summary>Tells every active behaviour that the application gained or lost focus.</summary>
        public static void SendApplicationMessage(string _method, object _value)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.isActiveAndEnabled && !mb.destroyed)
                {
                    if (_value == null)
                    {
                        CallByName(mb, _method);
                    }
                    else
                    {
                        CallByName(mb, _method, _value);
                    }
                }
            }
        }

        // OBJECTS =============================================================================================
        internal static void Register(GameObject _go)
        {
            objects.Add(_go);
        }

        public static IEnumerable<GameObject> AllObjects()
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.destroyed)
                {
                    yield return go;
                }
            }
        }

        internal static IEnumerable<Object> FindActive(Type _type)
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                if (_type.IsInstanceOfType(go))
                {
                    yield return go;
                }
                foreach (Component c in go.components.ToArray())
                {
                    if (!c.destroyed && _type.IsInstanceOfType(c))
                    {
                        yield return c;
                    }
                }
            }
        }

        static bool IsEngineType(Type _type)
        {
            return _type.Assembly == typeof(Engine).Assembly;
        }

        internal static void ComponentAdded(Component _component)
        {
            if (!IsEngineType(_component.GetType()))
            {
                FillSceneFields(_component);
            }
            MonoBehaviour mb = _component as MonoBehaviour;
            if (mb == null)
            {
                return;
            }
            behaviours.Add(mb);
            if (deferDepth > 0)
            {
                pendingAwake.Add(mb);
            }
            else if (mb.gameObject.activeInHierarchy)
            {
                Wake(mb);
            }
        }

        static void Wake(MonoBehaviour _mb)
        {
            if (!_mb.awoken && !_mb.destroyed)
            {
                _mb.awoken = true;
                CallByName(_mb, "Awake");
                if (_mb.enabledFlag && _mb.gameObject.activeInHierarchy && !_mb.destroyed)
                {
                    CallByName(_mb, "OnEnable");
                }
            }
        }

        internal static void BeginDefer()
        {
            deferDepth++;
        }

        internal static void EndDefer()
        {
            deferDepth--;
            if (deferDepth > 0)
            {
                return;
            }
            MonoBehaviour[] toWake = pendingAwake.ToArray();
            pendingAwake.Clear();
            foreach (MonoBehaviour mb in toWake)
            {
                if (mb.gameObject.activeInHierarchy)
                {
                    Wake(mb);
                }
            }
        }

        static IEnumerable<MonoBehaviour> BehavioursInTree(GameObject _go, bool _activeOnly)
        {
            List<MonoBehaviour> found = new List<MonoBehaviour>();
            CollectBehaviours(_go, found, _activeOnly);
            return found;
        }

        static void CollectBehaviours(GameObject _go, List<MonoBehaviour> _found, bool _activeOnly)
        {
            if (_activeOnly && !_go.activeSelfFlag)
            {
                return;
            }
            foreach (Component c in _go.components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.destroyed)
                {
                    _found.Add(mb);
                }
            }
            foreach (Transform child in _go.transform.children.ToArray())
            {
                CollectBehaviours(child.gameObject, _found, _activeOnly);
            }
        }

        internal static void Activated(GameObject _go)
        {
            foreach (MonoBehaviour mb in BehavioursInTree(_go, true))
            {
                if (!mb.awoken)
                {
                    if (deferDepth == 0)
                    {
                        Wake(mb);
                    }
                }
                else if (mb.enabledFlag)
                {
                    CallByName(mb, "OnEnable");
                }
            }
        }

        internal static void Deactivated(GameObject _go)
        {
            foreach (MonoBehaviour mb in BehavioursInTree(_go, true))
            {
                if (mb.awoken && mb.enabledFlag)
                {
                    CallByName(mb, "OnDisable");
                }
                foreach (Coroutine c in coroutines)
                {
                    if (c.owner == mb)
                    {
                        c.done = true;
                    }
                }
            }
        }

        internal static void QueueDestroy(Object _o, float _delay)
        {
            destroyQueue.Add(new KeyValuePair<Object, float>(_o, Time.time + _delay));
        }

        internal static void DestroyNow(Object _o)
        {
            if (_o is GameObject go)
            {
                bool active = go.activeInHierarchy;
                foreach (MonoBehaviour mb in BehavioursInTree(go, false))
                {
                    if (active && mb.awoken && mb.enabledFlag && mb.gameObject.activeInHierarchy)
                    {
                        CallByName(mb, "OnDisable");
                    }
                    if (mb.awoken)
                    {
                        CallByName(mb, "OnDestroy");
                    }
                }
                MarkDestroyed(go);
                Transform parent = go.transform.parent;
                if (parent != null)
                {
                    parent.children.Remove(go.transform);
                }
            }
            else if (_o is Component c)
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && mb.awoken)
                {
                    if (mb.isActiveAndEnabled)
                    {
                        CallByName(mb, "OnDisable");
                    }
                    CallByName(mb, "OnDestroy");
                }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                if (mb != null)
                {
                    behaviours.Remove(mb);
                }
            }
            else
            {
                _o.destroyed = true;
            }
        }

        static void MarkDestroyed(GameObject _go)
        {
            _go.destroyed = true;
            objects.Remove(_go);
            foreach (Component c in _go.components)
            {
                c.destroyed = true;
                if (c is MonoBehaviour mb)
                {
                    behaviours.Remove(mb);
                }
            }
            foreach (Transform child in _go.transform.children.ToArray())
            {
                MarkDestroyed(child.gameObject);
            }
        }

        // CALLS BY NAME =======================================================================================
        static MethodInfo FindMethod(Type _type, string _name, int _argCount)
        {
            string key = _type.FullName + "." + _name + "/" + _argCount;
            MethodInfo method;
            if (methodCache.TryGetValue(key, out method))
            {
                return method;
            }
            for (Type t = _type; t != null && method == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == _name && m.GetParameters().Length == _argCount)
                    {
                        method = m;
                        break;
                    }
                }
            }
            methodCache[key] = method;
            return method;
        }

        /// <summary>Calls a method by name as Unity's messages do; exceptions are logged, not thrown.</summary>
        public static object CallByName(MonoBehaviour _target, string _method, params object[] _args)
        {
            MethodInfo method = FindMethod(_target.GetType(), _method, _args.Length);
            if (method == null)
            {
                return null;
            }
            try
            {
                object result = method.Invoke(_target, _args);
                if (result is IEnumerator routine && method.ReturnType == typeof(IEnumerator) && IsLifeCycle(_method))
                {
                    _target.StartCoroutine(routine);
                }
                return result;
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        static bool IsLifeCycle(string _method)
        {
            return _method == "Start" || _method == "OnApplicationFocus" || _method == "OnApplicationPause";
        }

        // SCENE FIELDS ========================================================================================
        static bool IsSceneField(FieldInfo _field)
        {
            if (_field.IsStatic || _field.IsDefined(typeof(NonSerializedAttribute)))
            {
                return false;
            }
            return _field.IsPublic || _field.IsDefined(typeof(SerializeField));
        }

        static IEnumerable<FieldInfo> SceneFields(Type _type)
        {
            for (Type t = _type; t != null && !IsEngineType(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsSceneField(f))
                    {
                        yield return f;
                    }
                }
            }
        }

        static void FillSceneFields(Component _component)
        {
            foreach (FieldInfo field in SceneFields(_component.GetType()))
            {
                Type type = field.FieldType;
                if (field.GetValue(_component) != null)
                {
                    continue;
                }
                // Serialized arrays and lists are never null: the scene holds them empty.
                if (type.IsArray)
                {
                    field.SetValue(_component, Array.CreateInstance(type.GetElementType(), 0));
                    continue;
                }
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                {
                    field.SetValue(_component, Activator.CreateInstance(type));
                    continue;
                }
                if (field.IsDefined(typeof(HideInInspector)))
                {
                    continue;
                }
                // A null scene field of type GameObject, Transform or a concrete engine component
                // gets a new blank child object, or that child's component, assigned to it here,
                // unlike Unity, where an unassigned reference field stays null.
                if (type == typeof(GameObject) || type == typeof(Transform) || type == typeof(RectTransform) || (typeof(Component).IsAssignableFrom(type) && IsEngineType(type) && !type.IsAbstract && type != typeof(Component) && type != typeof(Behaviour) && type != typeof(MonoBehaviour)))
                {
                    bool rect = type == typeof(RectTransform) || type.Namespace == "UnityEngine.UI" || _component.transform is RectTransform;
                    GameObject child = new GameObject(field.Name, rect);
                    child.transform.SetParent(_component.transform, false);
                    object value = child;
                    if (type == typeof(Transform) || type == typeof(RectTransform))
                    {
                        value = child.transform;
                    }
                    else if (type != typeof(GameObject))
                    {
                        value = child.AddComponent(type);
                    }
                    field.SetValue(_component, value);
                }
            }
        }

        // INSTANTIATE =========================================================================================
        internal static Object Clone(Object _original, Transform _parent)
        {
            GameObject source = _original as GameObject ?? (_original as Component)?.gameObject;
            if (source == null)
            {
                return CloneAsset(_original);
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            BeginDefer();
            GameObject clone;
            try
            {
                clone = CloneTree(source, null, map, pairs);
                clone.name = source.name + "(Clone)";
                foreach (KeyValuePair<Component, Component> pair in pairs)
                {
                    CopyFields(pair.Key, pair.Value, map);
                }
                clone.transform.SetParent(_parent, false);
            }
            finally
            {
                EndDefer();
            }
            if (_original is Component)
            {
                return (Object)map[_original];
            }
            return clone;
        }

        static Object CloneAsset(Object _original)
        {
            // Every field is copied by reference, so a list or class held by the original is
            // shared with the copy, unlike Unity's Instantiate, which gives the copy its own copy
            // of the serialized data.
            Object copy = (Object)RuntimeHelpers.GetUninitializedObject(_original.GetType());
            for (Type t = _original.GetType(); t != null; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.Name != "instanceId")
                    {
                        f.SetValue(copy, f.GetValue(_original));
                    }
                }
            }
            return copy;
        }

        static GameObject CloneTree(GameObject _source, Transform _parent, Dictionary<object, object> _map, List<KeyValuePair<Component, Component>> _pairs)
        {
            GameObject copy = new GameObject(_source.name, _source.transform is RectTransform);
            copy.activeSelfFlag = _source.activeSelfFlag;
            copy.tag = _source.tag;
            copy.layer = _source.layer;
            _map[_source] = copy;
            _map[_source.transform] = copy.transform;
            _pairs.Add(new KeyValuePair<Component, Component>(_source.transform, copy.transform));
            if (_parent != null)
            {
                copy.transform.SetParent(_parent, false);
            }
            foreach (Component c in _source.components)
            {
                if (c is Transform || c.destroyed)
                {
                    continue;
                }
                Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.gameObject = copy;
                copy.components.Add(cc);
                _map[c] = cc;
                _pairs.Add(new KeyValuePair<Component, Component>(c, cc));
                if (cc is MonoBehaviour mb)
                {
                    behaviours.Add(mb);
                    pendingAwake.Add(mb);
                }
            }
            foreach (Transform child in _source.transform.children.ToArray())
            {
                if (!child.gameObject.destroyed)
                {
                    CloneTree(child.gameObject, copy.transform, _map, _pairs);
                }
            }
            return copy;
        }

        static readonly HashSet<string> engineBookkeeping = new HashSet<string> { "owner", "destroyed", "instanceId", "objectName", "awoken", "started", "children", "parentTransform" };

        static void CopyFields(Component _from, Component _to, Dictionary<object, object> _map)
        {
            for (Type t = _from.GetType(); t != null && t != typeof(Object); t = t.BaseType)
            {
                bool engine = IsEngineType(t);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (engine ? engineBookkeeping.Contains(f.Name) || f.IsInitOnly : !IsSceneField(f))
                    {
                        continue;
                    }
                    f.SetValue(_to, CopyValue(f.GetValue(_from), _map, 0));
                }
            }
        }

        static object CopyValue(object _value, Dictionary<object, object> _map, int _depth)
        {
            if (_value == null || _value is string || _value.GetType().IsValueType || _value is Delegate)
            {
                return _value is Delegate ? null : _value;
            }
            object mapped;
            if (_map.TryGetValue(_value, out mapped))
            {
                return mapped;
            }
            if (_value is Object)
            {
                return _value;
            }
            if (_depth > 8)
            {
                return _value;
            }
            Type type = _value.GetType();
            if (_value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), _map, _depth + 1), i);
                }
                return copy;
            }
            if (_value is IList list && type.IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in list)
                {
                    copy.Add(CopyValue(item, _map, _depth + 1));
                }
                return copy;
            }
            if (type.IsSerializable || type.IsDefined(typeof(SerializableAttribute)))
            {
                object copy = RuntimeHelpers.GetUninitializedObject(type);
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsDefined(typeof(NonSerializedAttribute)))
                        {
                            continue;
                        }
                        f.SetValue(copy, CopyValue(f.GetValue(_value), _map, _depth + 1));
                    }
                }
                return copy;
            }
            return _value;
        }
    }
}
