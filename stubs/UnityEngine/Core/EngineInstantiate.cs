// Stand-in for the Unity engine's Instantiate: deep copy of a GameObject tree by its serialized fields, references inside the tree remapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static partial class Engine
    {
        // Which fields a type copies. Game (and plug-in) scripts follow Unity's rule: public or [SerializeField],
        // not [NonSerialized], not readonly. Types of this assembly (the engine's own components and data, whose
        // state the engine keeps natively) copy every instance field but [NonSerialized] ones.
        sealed class CopyField
        {
            public FieldInfo Field;
            public bool All;
        }

        static readonly Dictionary<Type, List<CopyField>> s_copyFields = new Dictionary<Type, List<CopyField>>();
        static readonly Assembly s_engineAssembly = typeof(Object).Assembly;
        static readonly MethodInfo s_memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, bool hasPose, Vector3 position, Quaternion rotation)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject srcGo = original as GameObject;
            if (srcGo == null && original is Component)
            {
                srcGo = ((Component)original).m_gameObject;
            }
            if (srcGo == null)
            {
                return CloneAsset(original);
            }

            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<Component> sources = new List<Component>();
            Transform src = srcGo.m_transform;
            GameObject copy = CopyTree(src, null, map, sources);
            foreach (Component c in sources)
            {
                CopyFields(c, map[c], map, 0);
            }
            copy.m_name = srcGo.m_name + "(Clone)";

            Transform t = copy.m_transform;
            if (hasPose)
            {
                if (parent != null)
                {
                    Attach(t, parent);
                }
                t.position = position;
                t.rotation = rotation;
            }
            else if (parent != null)
            {
                Attach(t, parent);
                if (worldPositionStays)
                {
                    t.position = src.position;
                    t.rotation = src.rotation;
                    Vector3 s = src.lossyScale;
                    Vector3 ps = parent.lossyScale;
                    t.m_localScale = new Vector3(Div(s.x, ps.x), Div(s.y, ps.y), Div(s.z, ps.z));
                }
            }
            else
            {
                t.m_localPosition = src.position;
                t.m_localRotation = src.rotation;
                t.m_localScale = src.lossyScale;
            }

            if (IsLive(copy))
            {
                if (s_building)
                {
                    foreach (Component c in sources)
                    {
                        Component cc = (Component)map[c];
                        cc.m_deferred = true;
                        s_deferred.Add(cc);
                    }
                }
                else if (copy.activeInHierarchy)
                {
                    ActivateTree(t);
                }
            }
            return (Object)map[original];
        }

        static GameObject CopyTree(Transform src, Transform parentCopy, Dictionary<object, object> map, List<Component> sources)
        {
            GameObject sg = src.m_gameObject;
            GameObject cg = new GameObject(sg.m_name);
            cg.m_activeSelf = sg.m_activeSelf;
            cg.m_layer = sg.m_layer;
            cg.m_tag = sg.m_tag;
            cg.hideFlags = sg.hideFlags;
            Transform ct = cg.m_transform;
            ct.m_localPosition = src.m_localPosition;
            ct.m_localRotation = src.m_localRotation;
            ct.m_localScale = src.m_localScale;
            map[sg] = cg;
            map[src] = ct;
            if (parentCopy != null)
            {
                ct.m_parent = parentCopy;
                parentCopy.m_children.Add(ct);
            }
            foreach (Component c in sg.m_components)
            {
                if (c is Transform || c.m_destroyed)
                {
                    continue;
                }
                Component cc = CreateComponent(cg, c.GetType());
                Behaviour b = c as Behaviour;
                if (b != null)
                {
                    ((Behaviour)cc).m_enabled = b.m_enabled;
                }
                map[c] = cc;
                sources.Add(c);
            }
            foreach (Transform child in src.m_children)
            {
                CopyTree(child, ct, map, sources);
            }
            return cg;
        }

        // A copy of an object that is no GameObject or Component (a material, a scriptable object, ...).
        static Object CloneAsset(Object original)
        {
            Type type = original.GetType();
            Object copy;
            if (type.Assembly == s_engineAssembly)
            {
                copy = (Object)s_memberwiseClone.Invoke(original, null);
                Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
                for (Type t = type; t != typeof(Object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(AnyInstance))
                    {
                        object v = f.GetValue(original);
                        if (v is Array || v is IList || v is IDictionary)
                        {
                            f.SetValue(copy, CopyValue(v, f.FieldType, map, true, 0));
                        }
                    }
                }
            }
            else
            {
                copy = (Object)Activator.CreateInstance(type, true);
                CopyFields(original, copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance), 0);
            }
            copy.NewInstanceId();
            copy.m_destroyed = false;
            copy.m_name = original.m_name + "(Clone)";
            copy.hideFlags = original.hideFlags;
            return copy;
        }

        static List<CopyField> FieldsToCopy(Type type)
        {
            List<CopyField> list;
            if (s_copyFields.TryGetValue(type, out list))
            {
                return list;
            }
            list = new List<CopyField>();
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                bool all = t.Assembly == s_engineAssembly;
                foreach (FieldInfo f in t.GetFields(AnyInstance))
                {
                    if (f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType))
                    {
                        continue;
                    }
                    if (all || ((f.IsPublic || HasAttribute(f, "SerializeField")) && !f.IsInitOnly))
                    {
                        list.Add(new CopyField { Field = f, All = all });
                    }
                }
            }
            s_copyFields[type] = list;
            return list;
        }

        /// <summary>
        /// This matches any attribute whose type is named SerializeField or
        /// SerializeFieldAttribute, whatever its namespace. Unity's serializer honours only
        /// UnityEngine.SerializeField.
        /// </summary>
        static bool HasAttribute(FieldInfo f, string name)
        {
            foreach (object a in f.GetCustomAttributes(true))
            {
                string n = a.GetType().Name;
                if (n == name || n == name + "Attribute")
                {
                    return true;
                }
            }
            return false;
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
        {
            foreach (CopyField cf in FieldsToCopy(src.GetType()))
            {
                if (CanCopy(cf.Field.FieldType, cf.All, false))
                {
                    cf.Field.SetValue(dst, CopyValue(cf.Field.GetValue(src), cf.Field.FieldType, map, cf.All, depth));
                }
            }
        }

        static bool IsSerializableType(Type t)
        {
            return (t.Attributes & TypeAttributes.Serializable) != 0 && !t.IsAbstract && !t.IsGenericTypeDefinition;
        }

        static bool IsList(Type t)
        {
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        }

        // Whether a field of that type is copied (else the new instance keeps its own value).
        static bool CanCopy(Type t, bool all, bool inCollection)
        {
            if (typeof(Object).IsAssignableFrom(t) || t.IsPrimitive || t.IsEnum || t == typeof(string))
            {
                return true;
            }
            if (typeof(Delegate).IsAssignableFrom(t))
            {
                return false;
            }
            if (all)
            {
                return true;
            }
            if (t.IsArray)
            {
                return !inCollection && t.GetArrayRank() == 1 && CanCopy(t.GetElementType(), false, true);
            }
            if (IsList(t))
            {
                return !inCollection && CanCopy(t.GetGenericArguments()[0], false, true);
            }
            return t.Assembly == s_engineAssembly || (IsSerializableType(t) && t.Assembly != typeof(object).Assembly);
        }

        static object CopyValue(object value, Type t, Dictionary<object, object> map, bool all, int depth)
        {
            if (typeof(Object).IsAssignableFrom(t))
            {
                object mapped;
                return value != null && map.TryGetValue(value, out mapped) ? mapped : value;
            }
            if (value == null)
            {
                if (all || depth >= 7)
                {
                    return null;
                }
                // Unity's serializer has no null for these: a missing one comes back empty.
                if (t.IsArray)
                {
                    return Array.CreateInstance(t.GetElementType(), 0);
                }
                if (t == typeof(string))
                {
                    return "";
                }
                if (IsList(t) || (IsSerializableType(t) && t.Assembly != s_engineAssembly))
                {
                    object fresh = NewInstance(t);
                    if (!IsList(t))
                    {
                        CopyFields(fresh, fresh, map, depth + 1);
                    }
                    return fresh;
                }
                return null;
            }
            if (t.IsPrimitive || t.IsEnum || value is string)
            {
                return value;
            }
            Type vt = value.GetType();
            if (vt.IsArray)
            {
                Array a = (Array)value;
                Type et = vt.GetElementType();
                Array copy = Array.CreateInstance(et, a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    copy.SetValue(CopyValue(a.GetValue(i), et, map, all, depth + 1), i);
                }
                return copy;
            }
            if (IsList(vt))
            {
                IList a = (IList)value;
                Type et = vt.GetGenericArguments()[0];
                IList copy = (IList)Activator.CreateInstance(vt);
                foreach (object e in a)
                {
                    copy.Add(CopyValue(e, et, map, all, depth + 1));
                }
                return copy;
            }
            if (all)
            {
                object seen;
                if (!vt.IsValueType && map.TryGetValue(value, out seen))
                {
                    return seen;
                }
                if (value is IDictionary && vt.GetConstructor(Type.EmptyTypes) != null)
                {
                    IDictionary d = (IDictionary)value;
                    IDictionary copy = (IDictionary)Activator.CreateInstance(vt);
                    map[value] = copy;
                    foreach (DictionaryEntry e in d)
                    {
                        copy[CopyValue(e.Key, typeof(object), map, true, depth + 1)] = CopyValue(e.Value, typeof(object), map, true, depth + 1);
                    }
                    return copy;
                }
                if (vt.Assembly != s_engineAssembly || depth >= 7 || vt.IsPrimitive)
                {
                    return value;
                }
                object deep = vt.IsValueType ? value : s_memberwiseClone.Invoke(value, null);
                if (!vt.IsValueType)
                {
                    map[value] = deep;
                }
                CopyFields(value, deep, map, depth + 1);
                return deep;
            }
            if (vt.IsValueType && vt.Assembly == s_engineAssembly)
            {
                return value;
            }
            object result = vt.IsValueType ? value : NewInstance(vt.Assembly == s_engineAssembly ? vt : t);
            if (vt.Assembly == s_engineAssembly && !vt.IsValueType)
            {
                result = s_memberwiseClone.Invoke(value, null);
                CopyFields(value, result, map, depth + 1);
                return result;
            }
            if (depth >= 7)
            {
                return vt.IsValueType ? value : null;
            }
            CopyFields(value, result, map, depth + 1);
            return result;
        }

        static object NewInstance(Type t)
        {
            if (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                return Activator.CreateInstance(t, true);
            }
            return RuntimeHelpers.GetUninitializedObject(t);
        }
    }
}
