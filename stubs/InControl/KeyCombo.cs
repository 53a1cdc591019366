// Stand-in for the InControl plug-in: KeyCombo, a set of keyboard keys held together, read from the engine stand-in's keys (UnityEngine.Input).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace InControl
{
    public struct KeyCombo
    {
        static KeyCode[] s_keyboardKeys;

        List<KeyCode> m_keys;

        public int Count
        {
            get { return m_keys == null ? 0 : m_keys.Count; }
        }

        // True while every key of a non-empty combo is held.
        public bool IsPressed
        {
            get
            {
                if (Count == 0)
                {
                    return false;
                }
                foreach (KeyCode key in m_keys)
                {
                    if (!Input.GetKey(key))
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public void Clear()
        {
            m_keys = null;
        }

        // The keyboard keys held now. Modifier keys alone make a combo only when `modifiersAsKeys`.
        public static KeyCombo Detect(bool modifiersAsKeys)
        {
            KeyCombo keyCombo = new KeyCombo();
            keyCombo.m_keys = new List<KeyCode>();
            bool onlyModifiers = true;
            // Scans Unity's KeyCode values through UnityEngine.Input, where InControl's KeyCombo
            // works on its own Key enum.
            foreach (KeyCode key in KeyboardKeys())
            {
                if (Input.GetKey(key))
                {
                    keyCombo.m_keys.Add(key);
                    onlyModifiers &= IsModifier(key);
                }
            }
            if (!modifiersAsKeys && onlyModifiers)
            {
                keyCombo.m_keys.Clear();
            }
            return keyCombo;
        }

        public override string ToString()
        {
            return m_keys == null ? string.Empty : string.Join(" + ", m_keys);
        }

        internal void Save(BinaryWriter writer)
        {
            writer.Write(Count);
            for (int i = 0; i < Count; ++i)
            {
                writer.Write((int)m_keys[i]);
            }
        }

        internal void Load(BinaryReader reader)
        {
            int count = reader.ReadInt32();
            m_keys = new List<KeyCode>();
            for (int i = 0; i < count; ++i)
            {
                m_keys.Add((KeyCode)reader.ReadInt32());
            }
        }

        static KeyCode[] KeyboardKeys()
        {
            if (s_keyboardKeys == null)
            {
                List<KeyCode> keys = new List<KeyCode>();
                foreach (KeyCode key in Enum.GetValues(typeof(KeyCode)))
                {
                    string name = key.ToString();
                    if (key != KeyCode.None && !name.StartsWith("Mouse") && !name.StartsWith("Joystick") && !keys.Contains(key))
                    {
                        keys.Add(key);
                    }
                }
                s_keyboardKeys = keys.ToArray();
            }
            return s_keyboardKeys;
        }

        static bool IsModifier(KeyCode key)
        {
            string name = key.ToString();
            return name.EndsWith("Shift") || name.EndsWith("Control") || name.EndsWith("Alt") || name.EndsWith("Command") || name.EndsWith("Apple") || name.EndsWith("Windows");
        }
    }
}
