// Stand-in for the Unity engine's player loop: object registry, message methods by reflection, activation and destruction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static partial class Engine
    {
        // The message methods a component type declares (non-public and inherited included), found once per type.
        internal sealed class Messages
        {
            public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy, OnApplicationQuit;
        }

        const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static readonly Dictionary<Type, Messages> s_messageCache = new Dictionary<Type, Messages>();
        static readonly Dictionary<(Type, string), List<MethodInfo>> s_sendCache = new Dictionary<(Type, string), List<MethodInfo>>();
        static readonly List<GameObject> s_gameObjects = new List<GameObject>();
        static readonly List<Component> s_live = new List<Component>();

        internal static Messages GetMessages(Type type)
        {
            Messages m;
            if (!s_messageCache.TryGetValue(type, out m))
            {
                m = new Messages
                {
                    Awake = FindMessage(type, "Awake"),
                    OnEnable = FindMessage(type, "OnEnable"),
                    Start = FindMessage(type, "Start"),
                    Update = FindMessage(type, "Update"),
                    LateUpdate = FindMessage(type, "LateUpdate"),
                    FixedUpdate = FindMessage(type, "FixedUpdate"),
                    OnDisable = FindMessage(type, "OnDisable"),
                    OnDestroy = FindMessage(type, "OnDestroy"),
                    OnApplicationQuit = FindMessage(type, "OnApplicationQuit")
                };
                s_messageCache[type] = m;
            }
            return m;
        }

        static MethodInfo FindMessage(Type type, string name)
        {
            for (Type t = type; t != null && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
            {
                foreach (MethodInfo mi in t.GetMethods(AnyInstance))
                {
                    if (mi.Name == name && mi.GetParameters().Length == 0 && !mi.ContainsGenericParameters)
                    {
                        return mi;
                    }
                }
            }
            return null;
        }

        static Messages MessagesOf(Component c)
        {
            if (c.m_messages == null)
            {
                c.m_messages = GetMessages(c.GetType());
            }
            return c.m_messages;
        }

        // Calls a game method as the engine does: an exception is printed and the loop goes on.
        static void Call(Component c, MethodInfo mi, object[] args = null)
        {
            if (mi == null)
            {
                return;
            }
            object result;
            try
            {
                result = mi.Invoke(c, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return;
            }
            // Any IEnumerator that a called message returns is started as a coroutine here,
            // including Awake and Update. Unity runs only some messages as coroutines, such as
            // Start, and does not do so for Awake or Update.
            IEnumerator routine = result as IEnumerator;
            MonoBehaviour mb = c as MonoBehaviour;
            if (routine != null && mb != null && !mb.m_destroyed)
            {
                StartCoroutine(mb, routine);
            }
        }

        // Runs a per-frame message on every live, active and enabled component (started ones only when asked).
        static void CallAll(Func<Messages, MethodInfo> pick, bool startedOnly)
        {
            Component[] snapshot = s_live.ToArray();
            foreach (Component c in snapshot)
            {
                if (!c.m_destroyed && c.m_enableCalled && (c.m_startCalled || !startedOnly))
                {
                    Call(c, pick(MessagesOf(c)));
                }
            }
        }

        static void RunStarts()
        {
            for (int pass = 0; pass < 16; pass++)
            {
                bool any = false;
                Component[] snapshot = s_live.ToArray();
                foreach (Component c in snapshot)
                {
                    if (!c.m_destroyed && c.m_enableCalled && !c.m_startCalled)
                    {
                        c.m_startCalled = true;
                        any = true;
                        Call(c, MessagesOf(c).Start);
                    }
                }
                if (!any)
                {
                    break;
                }
            }
        }

        static void Compact()
        {
            s_live.RemoveAll(c => c.m_destroyed);
            s_coroutines.RemoveAll(c => c.m_done);
        }

        // Objects

        internal static void RegisterGameObject(GameObject go)
        {
            s_gameObjects.Add(go);
            go.m_sceneHandle = s_building ? s_buildingScene : s_activeScene.m_handle;
        }

        internal static bool IsLive(GameObject go)
        {
            if ((object)go == null || go.m_destroyed)
            {
                return false;
            }
            Transform t = go.m_transform;
            while (t.m_parent != null)
            {
                t = t.m_parent;
            }
            return !t.m_gameObject.m_isPrefabRoot;
        }

        // Awake once, then OnEnable if enabled and still active.
        static void Awaken(Component c)
        {
            if (c is Transform || c.m_destroyed || c.m_destroyCalled)
            {
                return;
            }
            if (!c.m_awakeCalled)
            {
                c.m_awakeCalled = true;
                s_live.Add(c);
                Call(c, MessagesOf(c).Awake);
            }
            if (!c.m_destroyed && !c.m_enableCalled && c.IsEnabledFlag && c.m_gameObject.activeInHierarchy)
            {
                c.m_enableCalled = true;
                Call(c, MessagesOf(c).OnEnable);
            }
        }

        static void Disable(Component c)
        {
            if (c.m_enableCalled)
            {
                c.m_enableCalled = false;
                Call(c, MessagesOf(c).OnDisable);
            }
        }

        static void ActivateTree(Transform t)
        {
            GameObject go = t.m_gameObject;
            if (!go.m_activeSelf || go.m_destroyed)
            {
                return;
            }
            foreach (Component c in go.m_components.ToArray())
            {
                if (!c.m_deferred && go.activeInHierarchy)
                {
                    Awaken(c);
                }
            }
            foreach (Transform child in t.m_children.ToArray())
            {
                ActivateTree(child);
            }
        }

        static void DeactivateTree(Transform t)
        {
            GameObject go = t.m_gameObject;
            if (!go.m_activeSelf || go.m_destroyed)
            {
                return;
            }
            foreach (Component c in go.m_components.ToArray())
            {
                Disable(c);
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null)
                {
                    StopAllCoroutines(mb);
                }
            }
            foreach (Transform child in t.m_children.ToArray())
            {
                DeactivateTree(child);
            }
        }

        internal static void SetActive(GameObject go, bool value)
        {
            if (go.m_activeSelf == value)
            {
                return;
            }
            if (!value)
            {
                bool wasActive = go.activeInHierarchy;
                if (wasActive && IsLive(go))
                {
                    DeactivateTree(go.m_transform);
                }
                go.m_activeSelf = false;
                return;
            }
            go.m_activeSelf = true;
            if (go.activeInHierarchy && IsLive(go))
            {
                ActivateTree(go.m_transform);
            }
        }

        internal static void SetEnabled(Behaviour b, bool value)
        {
            if (b.m_enabled == value)
            {
                return;
            }
            b.m_enabled = value;
            if (b.m_deferred || b.m_destroyed || !b.m_awakeCalled || !IsLive(b.m_gameObject) || !b.m_gameObject.activeInHierarchy)
            {
                return;
            }
            if (value)
            {
                Awaken(b);
            }
            else
            {
                Disable(b);
            }
        }

        internal static void SetParent(Transform t, Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(t.m_parent, p))
            {
                return;
            }
            if (p != null && p.IsChildOf(t))
            {
                Debug.LogError("Setting the parent of a transform to itself or a child would create a loop.");
                return;
            }
            GameObject go = t.m_gameObject;
            bool wasLive = IsLive(go);
            bool wasActive = wasLive && go.activeInHierarchy;
            Vector3 position = t.position;
            Quaternion rotation = t.rotation;
            Vector3 scale = t.lossyScale;

            if (wasActive && p != null && !(IsLive(p.m_gameObject) && p.m_gameObject.activeInHierarchy))
            {
                DeactivateTree(t);
            }
            Attach(t, p);
            if (worldPositionStays)
            {
                t.position = position;
                t.rotation = rotation;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                t.m_localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            if (!wasActive && IsLive(go) && go.activeInHierarchy)
            {
                ActivateTree(t);
            }
        }

        static float Div(float a, float b)
        {
            return b == 0f ? 0f : a / b;
        }

        // Moves a transform under a parent (or to the root) with no lifecycle; the subtree takes the parent's scene.
        static void Attach(Transform t, Transform p)
        {
            if (t.m_parent != null)
            {
                t.m_parent.m_children.RemoveAll(x => ReferenceEquals(x, t));
            }
            t.m_parent = p;
            if (p != null)
            {
                p.m_children.Add(t);
                SetSceneHandle(t, p.m_gameObject.m_sceneHandle);
            }
        }

        static void SetSceneHandle(Transform t, int handle)
        {
            t.m_gameObject.m_sceneHandle = handle;
            foreach (Transform child in t.m_children)
            {
                SetSceneHandle(child, handle);
            }
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if (go == null && target is Component)
            {
                go = ((Component)target).m_gameObject;
            }
            if (go == null)
            {
                return;
            }
            if (go.m_transform.m_parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            SetSceneHandle(go.m_transform, DontDestroyHandle);
        }

        // Components

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (go.m_destroyed || type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("AddComponent asking for invalid type " + type);
                return null;
            }
            foreach (object attr in type.GetCustomAttributes(true))
            {
                if (attr.GetType().Name == "RequireComponent")
                {
                    foreach (Type required in RequiredTypes(attr))
                    {
                        if (go.GetComponent(required) == null && !required.IsAbstract)
                        {
                            AddComponent(go, required);
                        }
                    }
                }
            }
            Component c = CreateComponent(go, type);
            if (s_building)
            {
                c.m_deferred = true;
                s_deferred.Add(c);
            }
            else if (IsLive(go) && go.activeInHierarchy)
            {
                Awaken(c);
            }
            return c;
        }

        static IEnumerable<Type> RequiredTypes(object attr)
        {
            foreach (FieldInfo f in attr.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (f.FieldType == typeof(Type) && f.GetValue(attr) != null)
                {
                    yield return (Type)f.GetValue(attr);
                }
            }
        }

        static Component CreateComponent(GameObject go, Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.m_gameObject = go;
            go.m_components.Add(c);
            return c;
        }

        // Destruction

        internal static void DestroyNow(Object obj)
        {
            if (obj == null)
            {
                return;
            }
            GameObject go = obj as GameObject;
            Component c = obj as Component;
            if (go != null)
            {
                bool live = IsLive(go);
                if (live && go.activeInHierarchy)
                {
                    DeactivateTree(go.m_transform);
                }
                if (live)
                {
                    CallOnDestroy(go.m_transform);
                }
                if (go.m_transform.m_parent != null)
                {
                    go.m_transform.m_parent.m_children.RemoveAll(x => ReferenceEquals(x, go.m_transform));
                }
                MarkDestroyed(go);
            }
            else if (c != null)
            {
                if (c is Transform)
                {
                    Debug.LogError("Destroying the transform component is not allowed.");
                    return;
                }
                Disable(c);
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null)
                {
                    StopAllCoroutines(mb);
                }
                if (c.m_awakeCalled && !c.m_destroyCalled && IsLive(c.m_gameObject))
                {
                    c.m_destroyCalled = true;
                    Call(c, MessagesOf(c).OnDestroy);
                }
                if (c.m_gameObject != null)
                {
                    c.m_gameObject.m_components.RemoveAll(x => ReferenceEquals(x, c));
                }
                c.m_destroyed = true;
            }
            else
            {
                obj.m_destroyed = true;
            }
        }

        static void CallOnDestroy(Transform t)
        {
            foreach (Component c in t.m_gameObject.m_components.ToArray())
            {
                if (c.m_awakeCalled && !c.m_destroyCalled && !c.m_destroyed)
                {
                    c.m_destroyCalled = true;
                    Call(c, MessagesOf(c).OnDestroy);
                }
            }
            foreach (Transform child in t.m_children.ToArray())
            {
                CallOnDestroy(child);
            }
        }

        static void MarkDestroyed(GameObject go)
        {
            go.m_destroyed = true;
            foreach (Component c in go.m_components)
            {
                c.m_destroyed = true;
                c.m_enableCalled = false;
            }
            int index = s_gameObjects.FindIndex(x => ReferenceEquals(x, go));
            if (index >= 0)
            {
                s_gameObjects.RemoveAt(index);
            }
            foreach (Transform child in go.m_transform.m_children.ToArray())
            {
                MarkDestroyed(child.m_gameObject);
            }
        }

        // Finding

        internal static Object[] FindObjectsOfType(Type type, bool firstOnly)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject go in s_gameObjects)
            {
                if (!IsLive(go) || !go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    found.Add(go);
                }
                foreach (Component c in go.m_components)
                {
                    if (type.IsInstanceOfType(c) && !c.m_destroyed)
                    {
                        found.Add(c);
                    }
                }
                if (firstOnly && found.Count > 0)
                {
                    break;
                }
            }
            Array result = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++)
            {
                result.SetValue(found[i], i);
            }
            return (Object[])result;
        }

        internal static GameObject FindGameObject(string name)
        {
            if (name.IndexOf('/') < 0)
            {
                foreach (GameObject go in s_gameObjects)
                {
                    if (go.m_name == name && IsLive(go) && go.activeInHierarchy)
                    {
                        return go;
                    }
                }
                return null;
            }
            string path = name.TrimStart('/');
            int slash = path.IndexOf('/');
            string rootName = slash < 0 ? path : path.Substring(0, slash);
            foreach (GameObject go in s_gameObjects)
            {
                if (go.m_transform.m_parent == null && go.m_name == rootName && IsLive(go) && go.activeInHierarchy)
                {
                    Transform t = slash < 0 ? go.m_transform : go.m_transform.Find(path.Substring(slash + 1));
                    if (t != null && t.m_gameObject.activeInHierarchy)
                    {
                        return t.m_gameObject;
                    }
                }
            }
            return null;
        }

        // Messages by method name to the MonoBehaviours: mode 0 the object, 1 it and its parents, 2 it and its children.

        internal static void SendMessage(GameObject go, string methodName, object value, bool hasValue, SendMessageOptions options, int mode)
        {
            bool received = false;
            if (mode == 1)
            {
                for (Transform t = go.m_transform; t != null; t = t.m_parent)
                {
                    received |= SendTo(t.m_gameObject, methodName, value, hasValue);
                }
            }
            else if (mode == 2)
            {
                received = Broadcast(go.m_transform, methodName, value, hasValue);
            }
            else
            {
                received = SendTo(go, methodName, value, hasValue);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        static bool Broadcast(Transform t, string methodName, object value, bool hasValue)
        {
            bool received = SendTo(t.m_gameObject, methodName, value, hasValue);
            foreach (Transform child in t.m_children.ToArray())
            {
                received |= Broadcast(child, methodName, value, hasValue);
            }
            return received;
        }

        static bool SendTo(GameObject go, string methodName, object value, bool hasValue)
        {
            if (go.m_destroyed || !go.activeInHierarchy)
            {
                return false;
            }
            bool received = false;
            foreach (Component c in go.m_components.ToArray())
            {
                if (c.m_destroyed || !(c is MonoBehaviour))
                {
                    continue;
                }
                MethodInfo withArg = null;
                MethodInfo noArg = null;
                foreach (MethodInfo mi in MethodsNamed(c.GetType(), methodName))
                {
                    ParameterInfo[] ps = mi.GetParameters();
                    if (ps.Length == 0)
                    {
                        noArg = noArg ?? mi;
                    }
                    else if (withArg == null && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value)))
                    {
                        withArg = mi;
                    }
                }
                if (hasValue && withArg != null)
                {
                    received = true;
                    Call(c, withArg, new object[] { value });
                }
                else if (noArg != null)
                {
                    received = true;
                    Call(c, noArg);
                }
                else if (MethodsNamed(c.GetType(), methodName).Count > 0)
                {
                    received = true;
                    Debug.LogError("Failed to call function " + methodName + " of class " + c.GetType().Name);
                }
            }
            return received;
        }

        // Instance methods of that name with at most one parameter, most derived first.
        static List<MethodInfo> MethodsNamed(Type type, string name)
        {
            (Type, string) key = (type, name);
            List<MethodInfo> list;
            if (!s_sendCache.TryGetValue(key, out list))
            {
                list = new List<MethodInfo>();
                for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
                {
                    foreach (MethodInfo mi in t.GetMethods(AnyInstance))
                    {
                        if (mi.Name == name && mi.GetParameters().Length <= 1 && !mi.ContainsGenericParameters)
                        {
                            list.Add(mi);
                        }
                    }
                }
                s_sendCache[key] = list;
            }
            return list;
        }
    }
}
