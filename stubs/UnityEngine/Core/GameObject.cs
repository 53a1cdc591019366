// Stand-in for the Unity engine: UnityEngine.GameObject (active state, components, Find, messages by method name).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        internal bool m_activeSelf = true;
        internal bool m_isPrefabRoot;
        internal int m_sceneHandle;
        internal int m_layer;
        internal string m_tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, null)
        {
        }

        public GameObject(string name, params Type[] components)
        {
            m_name = name;
            Engine.RegisterGameObject(this);
            m_transform = new Transform();
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            if (components != null)
            {
                foreach (Type t in components)
                {
                    AddComponent(t);
                }
            }
        }

        public Transform transform
        {
            get { return m_transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return m_activeSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_transform; t != null; t = t.m_parent)
                {
                    if (!t.m_gameObject.m_activeSelf)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public int layer
        {
            get { return m_layer; }
            // Any int is stored here. Unity accepts only layers 0 to 31 and reports an error for
            // other values.
            set { m_layer = value; }
        }

        public string tag
        {
            get { return m_tag; }
            // Any string is accepted as a tag here. Unity rejects a tag that is not defined in its
            // tag list.
            set { m_tag = value; }
        }

        public bool CompareTag(string tag)
        {
            return m_tag == tag;
        }

        public void SetActive(bool value)
        {
            Engine.SetActive(this, value);
        }

        // Components

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            return Engine.AddComponent(this, componentType);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_components)
            {
                if (type.IsInstanceOfType(c) && !c.m_destroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public T GetComponent<T>()
        {
            Component c = GetComponent(typeof(T));
            return c == null ? default(T) : (T)(object)c;
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            Component c = FirstInChildren(m_transform, typeof(T), includeInactive);
            return c == null ? default(T) : (T)(object)c;
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            CollectInChildren(m_transform, typeof(T), includeInactive, list);
            return list.ToArray();
        }

        public Component GetComponentInParent(Type type)
        {
            for (Transform t = m_transform; t != null; t = t.m_parent)
            {
                if (t.m_gameObject.activeInHierarchy)
                {
                    Component c = t.m_gameObject.GetComponent(type);
                    if (c != null)
                    {
                        return c;
                    }
                }
            }
            return null;
        }

        public T GetComponentInParent<T>()
        {
            Component c = GetComponentInParent(typeof(T));
            return c == null ? default(T) : (T)(object)c;
        }

        static void Collect<T>(GameObject go, Type type, List<T> list)
        {
            foreach (Component c in go.m_components)
            {
                if (type.IsInstanceOfType(c) && !c.m_destroyed)
                {
                    list.Add((T)(object)c);
                }
            }
        }

        static Component FirstInChildren(Transform t, Type type, bool includeInactive)
        {
            if (!includeInactive && !t.m_gameObject.activeInHierarchy)
            {
                return null;
            }
            Component c = t.m_gameObject.GetComponent(type);
            if (c != null)
            {
                return c;
            }
            foreach (Transform child in t.m_children)
            {
                c = FirstInChildren(child, type, includeInactive);
                if (c != null)
                {
                    return c;
                }
            }
            return null;
        }

        static void CollectInChildren<T>(Transform t, Type type, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !t.m_gameObject.activeInHierarchy)
            {
                return;
            }
            Collect(t.m_gameObject, type, list);
            foreach (Transform child in t.m_children)
            {
                CollectInChildren(child, type, includeInactive, list);
            }
        }

        // Messages

        public void SendMessage(string methodName)
        {
            Engine.SendMessage(this, methodName, null, false, SendMessageOptions.RequireReceiver, 0);
        }

        public void SendMessage(string methodName, object value)
        {
            Engine.SendMessage(this, methodName, value, true, SendMessageOptions.RequireReceiver, 0);
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            Engine.SendMessage(this, methodName, null, false, options, 0);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            Engine.SendMessage(this, methodName, value, true, options, 0);
        }

        public void SendMessageUpwards(string methodName)
        {
            Engine.SendMessage(this, methodName, null, false, SendMessageOptions.RequireReceiver, 1);
        }

        public void SendMessageUpwards(string methodName, object value)
        {
            Engine.SendMessage(this, methodName, value, true, SendMessageOptions.RequireReceiver, 1);
        }

        public void SendMessageUpwards(string methodName, SendMessageOptions options)
        {
            Engine.SendMessage(this, methodName, null, false, options, 1);
        }

        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
        {
            Engine.SendMessage(this, methodName, value, true, options, 1);
        }

        public void BroadcastMessage(string methodName)
        {
            Engine.SendMessage(this, methodName, null, false, SendMessageOptions.RequireReceiver, 2);
        }

        public void BroadcastMessage(string methodName, object value)
        {
            Engine.SendMessage(this, methodName, value, true, SendMessageOptions.RequireReceiver, 2);
        }

        public void BroadcastMessage(string methodName, SendMessageOptions options)
        {
            Engine.SendMessage(this, methodName, null, false, options, 2);
        }

        public void BroadcastMessage(string methodName, object value, SendMessageOptions options)
        {
            Engine.SendMessage(this, methodName, value, true, options, 2);
        }

        // Find

        public static GameObject Find(string name)
        {
            return Engine.FindGameObject(name);
        }
    }
}
