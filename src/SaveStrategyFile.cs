/*
 * Keeps one user's keys as strings in memory and writes them to one text file. The getters and
 * setters touch only the dictionary, so nothing reaches disk until Save is called. Load replaces
 * the whole dictionary with what the file holds. Numbers are stored as invariant-culture text and
 * parsed again on each get. Save and Load each clear and then set the completion, success and log
 * fields that the caller reads once the call returns.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// Keeps one user's keys in a file of its own under Application.persistentDataPath, e.g.
/// "User0.saveData". Each line holds a key and its value separated by a tab; tabs, line breaks and
/// backslashes inside them are escaped. Load and Save finish at once, so GetComplete is true as soon
/// as they return. A missing file loads as an empty save.
/// </summary>
public class SaveStrategyFile : ISaveStrategy
{
    public static readonly string FILE_EXTENSION = ".saveData";

    private string m_path;
    private Dictionary<string, string> m_values = new Dictionary<string, string>();
    private bool m_complete = false;
    private bool m_success = false;
    private bool m_corrupt = false;
    private string m_log = string.Empty;

    public SaveStrategyFile(string userUid)
    {
        m_path = Path.Combine(Application.persistentDataPath, userUid + FILE_EXTENSION);
    }

    // Interface
    public void RegisterCallbacks()
    {
    }

    public void DeregisterCallbacks()
    {
    }

    public void Save()
    {
        m_complete = false;
        try
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> pair in m_values)
            {
                // Escaping leaves each pair on one line with exactly one raw tab between key and
                // value, which is what Load splits on.
                sb.Append(Escape(pair.Key)).Append('\t').Append(Escape(pair.Value)).Append('\n');
            }

            // Written beside the old file first, so a failed write never leaves half a save.
            Directory.CreateDirectory(Path.GetDirectoryName(m_path));
            string tempPath = m_path + ".tmp";
            File.WriteAllText(tempPath, sb.ToString());
            // The third argument allows overwriting, so the temp file replaces an existing save in
            // one move and the first save works the same way.
            File.Move(tempPath, m_path, true);

            m_success = true;
            m_log = "Saved " + m_values.Count + " keys to " + m_path;
        }
        catch (Exception e)
        {
            m_success = false;
            m_log = "Save failed for " + m_path + ": " + e.Message;
        }
        m_complete = true;
    }

    public void Load()
    {
        m_complete = false;
        m_corrupt = false;
        // Clearing first means keys from an earlier load never survive, even when the file is
        // missing.
        m_values.Clear();
        try
        {
            if (File.Exists(m_path))
            {
                foreach (string line in File.ReadAllLines(m_path))
                {
                    if (line.Length == 0)
                    {
                        continue;
                    }

                    int tab = line.IndexOf('\t');
                    // A line with no tab marks the save corrupt but is only skipped, so the other
                    // pairs still load while GetSuccess reports false.
                    if (tab < 0)
                    {
                        m_corrupt = true;
                        continue;
                    }
                    // The split is at the first tab; if a key appears twice, the value from its
                    // last line wins.
                    m_values[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
                }
                m_log = "Loaded " + m_values.Count + " keys from " + m_path;
            }
            else
            {
                m_log = "No save at " + m_path;
            }
            // A missing file counts as a success with no keys.
            m_success = !m_corrupt;
        }
        catch (Exception e)
        {
            m_success = false;
            m_log = "Load failed for " + m_path + ": " + e.Message;
        }
        m_complete = true;
    }

    public bool GetComplete()
    {
        return m_complete;
    }

    public bool GetSuccess()
    {
        return m_success;
    }

    public bool GetCorrupt()
    {
        return m_corrupt;
    }

    public string GetLog()
    {
        return m_log;
    }

    /// <summary>
    /// Forgets every key and removes the file.
    /// </summary>
    public void DeleteAll()
    {
        m_values.Clear();
        // The file goes at once, while the setters and DeleteKey change nothing on disk until
        // Save.
        if (File.Exists(m_path))
        {
            File.Delete(m_path);
        }
    }

    public void DeleteKey(string key)
    {
        // Only the in-memory copy changes; the file keeps the key until the next Save.
        m_values.Remove(key);
    }

    public float GetFloat(string key)
    {
        string value;
        float result;
        // A missing key and an unparsable value both read as 0, so only HasKey tells them apart.
        if (m_values.TryGetValue(key, out value) && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
        {
            return result;
        }
        return 0f;
    }

    public int GetInt(string key)
    {
        string value;
        int result;
        if (m_values.TryGetValue(key, out value) && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
        {
            return result;
        }
        return 0;
    }

    public string GetString(string key)
    {
        string value;
        return m_values.TryGetValue(key, out value) ? value : string.Empty;
    }

    public bool HasKey(string key)
    {
        return m_values.ContainsKey(key);
    }

    public void SetFloat(string key, float value)
    {
        // The round-trip format and invariant culture make the text parse back to the same float
        // under any locale; for example, 0.5 is always written with a dot.
        m_values[key] = value.ToString("R", CultureInfo.InvariantCulture);
    }

    public void SetInt(string key, int value)
    {
        m_values[key] = value.ToString(CultureInfo.InvariantCulture);
    }

    public void SetString(string key, string value)
    {
        // A null is stored as empty, so it reads back as an empty string, not null.
        m_values[key] = value ?? string.Empty;
    }

    // Local
    private static string Escape(string text)
    {
        // Backslashes are doubled before the other replacements so the backslashes those add are
        // not doubled again; a tab becomes a backslash followed by t.
        return text.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
    }

    private static string Unescape(string text)
    {
        StringBuilder sb = new StringBuilder(text.Length);
        for (int i = 0; i < text.Length; ++i)
        {
            char c = text[i];
            // A backslash consumes the next character: t, n and r become their control characters,
            // and any other, such as a second backslash, stands for itself. A lone trailing
            // backslash is kept.
            if (c == '\\' && i + 1 < text.Length)
            {
                ++i;
                switch (text[i])
                {
                    case 't': sb.Append('\t'); break;
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    default: sb.Append(text[i]); break;
                }
            }
            else
            {
                sb.Append(c);
            }
        }
        return sb.ToString();
    }
}
