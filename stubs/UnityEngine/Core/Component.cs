// Stand-in for the Unity engine: UnityEngine.Component, the base of everything attached to a GameObject.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_gameObject;
        internal bool m_awakeCalled;
        internal bool m_enableCalled;
        internal bool m_startCalled;
        internal bool m_deferred;
        internal bool m_destroyCalled;
        internal Engine.Messages m_messages;

        public GameObject gameObject
        {
            get { return m_gameObject; }
        }

        public Transform transform
        {
            // Null here once no GameObject is set, where Unity throws for a component that was
            // destroyed.
            get { return m_gameObject == null ? null : m_gameObject.m_transform; }
        }

        public string tag
        {
            get { return m_gameObject.tag; }
            set { m_gameObject.tag = value; }
        }

        internal override string GetName()
        {
            return m_gameObject == null ? m_name : m_gameObject.m_name;
        }

        internal override void SetName(string value)
        {
            if (m_gameObject == null)
            {
                m_name = value;
            }
            else
            {
                m_gameObject.m_name = value;
            }
        }

        // Whether the engine treats it as enabled (only Behaviours can be switched off).
        internal virtual bool IsEnabledFlag
        {
            get { return true; }
        }

        public Component GetComponent(Type type)
        {
            return m_gameObject.GetComponent(type);
        }

        public T GetComponent<T>()
        {
            return m_gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return m_gameObject.GetComponentInChildren<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return m_gameObject.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return m_gameObject.GetComponentsInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return m_gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return m_gameObject.GetComponentInParent<T>();
        }

        public void SendMessage(string methodName)
        {
            m_gameObject.SendMessage(methodName);
        }

        public void SendMessage(string methodName, object value)
        {
            m_gameObject.SendMessage(methodName, value);
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            m_gameObject.SendMessage(methodName, options);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            m_gameObject.SendMessage(methodName, value, options);
        }

        public void SendMessageUpwards(string methodName)
        {
            m_gameObject.SendMessageUpwards(methodName);
        }

        public void SendMessageUpwards(string methodName, object value)
        {
            m_gameObject.SendMessageUpwards(methodName, value);
        }

        public void SendMessageUpwards(string methodName, SendMessageOptions options)
        {
            m_gameObject.SendMessageUpwards(methodName, options);
        }

        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
        {
            m_gameObject.SendMessageUpwards(methodName, value, options);
        }

        public void BroadcastMessage(string methodName)
        {
            m_gameObject.BroadcastMessage(methodName);
        }

        public void BroadcastMessage(string methodName, object value)
        {
            m_gameObject.BroadcastMessage(methodName, value);
        }

        public void BroadcastMessage(string methodName, SendMessageOptions options)
        {
            m_gameObject.BroadcastMessage(methodName, options);
        }

        public void BroadcastMessage(string methodName, object value, SendMessageOptions options)
        {
            m_gameObject.BroadcastMessage(methodName, value, options);
        }
    }

    public class Behaviour : Component
    {
        internal bool m_enabled = true;

        public bool enabled
        {
            get { return m_enabled; }
            set { Engine.SetEnabled(this, value); }
        }

        public bool isActiveAndEnabled
        {
            get { return m_enabled && m_gameObject != null && m_gameObject.activeInHierarchy && m_enableCalled; }
        }

        internal override bool IsEnabledFlag
        {
            get { return m_enabled; }
        }
    }
}
