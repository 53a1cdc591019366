// Stand-in for the Unity engine: UnityEngine.Object, the base of every engine-owned object (destroyed ones compare == null).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int s_nextId;

        internal int m_instanceId = ++s_nextId;
        internal bool m_destroyed;
        internal string m_name = "";

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        public HideFlags hideFlags { get; set; }

        internal virtual string GetName()
        {
            return m_name;
        }

        internal virtual void SetName(string value)
        {
            m_name = value;
        }

        internal void NewInstanceId()
        {
            m_instanceId = ++s_nextId;
        }

        public int GetInstanceID()
        {
            return m_instanceId;
        }

        public override int GetHashCode()
        {
            return m_instanceId;
        }

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object))
            {
                return false;
            }
            return this == (Object)other;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        static bool IsNull(Object o)
        {
            return (object)o == null || o.m_destroyed;
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x);
            bool yNull = IsNull(y);
            if (xNull || yNull)
            {
                return xNull && yNull;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public static implicit operator bool(Object exists)
        {
            return !IsNull(exists);
        }

        // Instantiate

        public static Object Instantiate(Object original)
        {
            return Engine.Instantiate(original, null, false, false, Vector3.zero, Quaternion.identity);
        }

        public static Object Instantiate(Object original, Transform parent)
        {
            return Engine.Instantiate(original, parent, false, false, Vector3.zero, Quaternion.identity);
        }

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            return Engine.Instantiate(original, parent, instantiateInWorldSpace, false, Vector3.zero, Quaternion.identity);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Engine.Instantiate(original, null, true, true, position, rotation);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            return Engine.Instantiate(original, parent, true, true, position, rotation);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Instantiate((Object)original, parent);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Instantiate((Object)original, parent, worldPositionStays);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation, parent);
        }

        // Destroy

        public static void Destroy(Object obj)
        {
            Engine.DestroyLater(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            Engine.DestroyLater(obj, t);
        }

        public static void DestroyObject(Object obj)
        {
            Engine.DestroyLater(obj, 0f);
        }

        public static void DestroyObject(Object obj, float t)
        {
            Engine.DestroyLater(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            Engine.DestroyNow(obj);
        }

        /// <summary>
        /// The flag is ignored in this stub; in Unity, destroying an asset fails unless it is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            Engine.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            Engine.DontDestroyOnLoad(target);
        }

        // Find

        public static Object FindObjectOfType(Type type)
        {
            Object[] found = Engine.FindObjectsOfType(type, true);
            return found.Length > 0 ? found[0] : null;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            return Engine.FindObjectsOfType(type, false);
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return (T[])Engine.FindObjectsOfType(typeof(T), false);
        }
    }
}
