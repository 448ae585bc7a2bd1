/*
 * Holds profile values in four static dictionaries, one per value type, and saves them to a single
 * slot file through Platform.Current. Initialize is the public call that creates the dictionaries,
 * so it must run before any getter or setter; it then calls Load when the slot file exists. Save
 * writes every entry as key, type name and value into a memory buffer and passes the bytes to
 * WriteFile in one call. Load replays each stored record through the matching setter. Getters
 * store their default for a missing key, so a value that was only read still appears in the next
 * save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Keeps typed key/value profile data and saves it to a binary slot file.
/// </summary>
public class MyProfilePrefs
{
    /// <summary>
    /// Each type has its own dictionary, so one key can hold an int and a string at the same time;
    /// both are saved, and each reloads into its own dictionary.
    /// </summary>
    private static Dictionary<string, int> intDictionary;
    private static Dictionary<string, ulong> ulongDictionary;
    private static Dictionary<string, float> floatDictionary;
    private static Dictionary<string, string> stringDictionary;

    /// <summary>Read-Write slot name.</summary>
    static string slotName = "slot1.save";

    //--------------------------------------------
    // General protocol.
    //--------------------------------------------

    public static void Initialize()
    {
        // Empty dictionaries are created before Load so its setters have somewhere to write;
        // calling Initialize again therefore discards any values set since the last load.
        LoadDefaults();
        // Without a save file the profile stays empty and getters return their defaults.
        if (!Platform.Current.IsFileExists(slotName))
        {
            Debug.Log("MyProfilePrefs -> Save not found!");
        }
        else
        {
            Load();
        }
    }

    static void LoadDefaults()
    {
        // Read'm and weep.
        intDictionary = new Dictionary<string, int>();
        floatDictionary = new Dictionary<string, float>();
        stringDictionary = new Dictionary<string, string>();

        ulongDictionary = new Dictionary<string, ulong>();
    }

    /// <summary>
    /// The whole file is built in memory first and then written to the slot in a single WriteFile
    /// call.
    /// </summary>
    public static void Save()
    {
        // Create an in-memory stream on which to write BINARY data.
        var stream = new MemoryStream();
        if (stream == null)
        {
            Debug.LogError("MyProfilePrefs.Save -> Steam is null!");
            return;
        }

        // Create a binary writer stream on top of our in-memory stream.
        var dataWriter = new BinaryWriter(stream);
        if (dataWriter == null)
        {
            Debug.LogError("MyProfilePrefs.Save -> Writer is null!");
            stream.Close();
            return;
        }

        // Save our data to the binary writer.
        Save(dataWriter);

        // Write the binary data to the slotName.
        if (Platform.Current.WriteFile(slotName, stream.ToArray()))
        {
        }
    }

    /// <summary>
    /// Each entry becomes three fields: the key and the type name as BinaryWriter strings (a length
    /// prefix, then UTF-8 bytes), then the raw value. For example, an int entry "coins" = 5 takes 6
    /// bytes for the key, 4 for "INT" and 4 for the value, 14 in all. Closing the writer also
    /// closes the MemoryStream, and the caller can still use it because MemoryStream.ToArray
    /// returns the contents of a closed stream.
    /// </summary>
    static void Save(BinaryWriter writer)
    {
        // SAVE INT
        foreach (var kvp in intDictionary)
        {
            writer.Write(kvp.Key);
            writer.Write(ValueType.INT.ToString());
            writer.Write(kvp.Value);
        }

        // SAVE FLOAT
        foreach (var kvp in floatDictionary)
        {
            writer.Write(kvp.Key);
            writer.Write(ValueType.FLOAT.ToString());
            writer.Write(kvp.Value);
        }

        // SAVE STRING
        foreach (var kvp in stringDictionary)
        {
            writer.Write(kvp.Key);
            writer.Write(ValueType.STRING.ToString());
            writer.Write(kvp.Value);
        }

        // SAVE ULONG
        foreach (var kvp in ulongDictionary)
        {
            writer.Write(kvp.Key);
            writer.Write(ValueType.ULONG.ToString());
            writer.Write(kvp.Value);
        }

        // Don't leak it!
        writer.Close();
    }

    /// <summary>
    /// Records go through the setters, so loading overwrites the keys found in the file and keeps
    /// any others already present. When the startover launch option is set, nothing is read and the
    /// current values stay.
    /// </summary>
    public static void Load()
    {
        if (LaunchOptions.Instance.startover)
        {
            return;
        }

        try
        {
            // Read the contents of file on slotName.
            byte[] readData;

            // The return value of ReadFile is not checked; a null buffer makes the MemoryStream
            // constructor throw, and the catch below logs it.
            Platform.Current.ReadFile(slotName, out readData);

            // Create an in-memory stream from given data.
            var stream = new MemoryStream(readData);
            if (stream == null)
            {
                Debug.LogError("MyProfilePrefs.Load -> Steam is null!");
                return;
            }

            // Create a READER of the given data.
            var dataReader = new BinaryReader(stream);
            if (dataReader == null)
            {
                Debug.LogError("MyProfilePrefs.Load -> Reader is null!");
                stream.Close();
                return;
            }

            // Records are applied as they are read, so if parsing fails part way, the entries
            // before the bad record stay in the dictionaries.
            Load(dataReader);
        }

        catch (Exception ex)
        {
            Debug.LogException(ex);
            return;
        }

        // The per-type key counts are logged only after a load that did not throw.
        if (Platform.Current.AllowDebug)
        {
            Debug.Log("MyProfilePrefs.Load -> Success!");

            if (intDictionary.Count > 0) Debug.Log("Found [INT] keys: " + intDictionary.Count);
            if (floatDictionary.Count > 0) Debug.Log("Found [FLOAT] keys: " + floatDictionary.Count);
            if (stringDictionary.Count > 0) Debug.Log("Found [STRING] keys: " + stringDictionary.Count);
            if (ulongDictionary.Count > 0) Debug.Log("Found [ULONG] keys: " + ulongDictionary.Count);
        }
    }

    /// <summary>
    /// Reads records until PeekChar reports the end of the stream, following the key, type name and
    /// value layout that Save writes. The order of types in the file does not matter, because each
    /// record names its own type.
    /// </summary>
    static void Load(BinaryReader reader)
    {
        // If we have reader content to consume...
        while (reader.PeekChar() != -1)
        {
            // Read the keys name!
            string readkey = reader.ReadString();

            // Then the value type!
            ValueType type = (ValueType) Enum.Parse(typeof(ValueType), reader.ReadString(), true);

            // The type name is parsed case-insensitively, and a name that is not a ValueType
            // member makes Enum.Parse throw, which the public Load catches. Each branch reads the
            // value at the width it was written with: 4 bytes for int and float, 8 for ulong, and
            // a length-prefixed string for strings.
            switch (type)
            {
                case ValueType.INT:
                    SetInt(readkey, reader.ReadInt32());
                    break;

                case ValueType.FLOAT:
                    SetFloat(readkey, reader.ReadSingle());
                    break;

                case ValueType.STRING:
                    SetString(readkey, reader.ReadString());
                    break;

                case ValueType.ULONG:
                    SetULong(readkey, reader.ReadUInt64());
                    break;
            }
        }

        // No longer needed.
        reader.Close();
    }
    
    //--------------------------------------------
    // INT
    //--------------------------------------------

    public static void SetInt(string key, int value)
    {
        // Adds a new key or overwrites an existing one, so when a file repeats a key the last
        // record wins.
        if (intDictionary.ContainsKey(key))
        {
            intDictionary[key] = value;
        }
        else
        {
            intDictionary.Add(key, value);
        }
    }

    /// <summary>
    /// A missing key is stored with the given default as well as returned. For example, on an empty
    /// profile GetInt("level", 1) returns 1 and leaves level = 1 in the dictionary, so the next
    /// Save writes it.
    /// </summary>
    public static int GetInt(string key, int defaultValue = 0)
    {
        var value = defaultValue;
        if (intDictionary.ContainsKey(key))
        {
            value = intDictionary[key];
        }
        else
        {
            intDictionary.Add(key, defaultValue);
        }
        return value;
    }

    //--------------------------------------------
    // ULONG
    //--------------------------------------------

    public static void SetULong(string key, ulong value)
    {
        if (ulongDictionary.ContainsKey(key))
        {
            ulongDictionary[key] = value;
        }
        else
        {
            ulongDictionary.Add(key, value);
        }
    }

    /// <summary>
    /// Uses the same read-or-store-default rule as GetInt.
    /// </summary>
    public static ulong GetULong(string key, ulong defaultValue = 0)
    {
        var value = defaultValue;
        if (ulongDictionary.ContainsKey(key))
        {
            value = ulongDictionary[key];
        }
        else
        {
            ulongDictionary.Add(key, defaultValue);
        }
        return value;
    }

    //--------------------------------------------
    // FLOAT
    //--------------------------------------------

    public static void SetFloat(string key, float value)
    {
        if (floatDictionary.ContainsKey(key))
        {
            floatDictionary[key] = value;
        }
        else
        {
            floatDictionary.Add(key, value);
        }
    }

    public static float GetFloat(string key, float defaultValue = 0.0f)
    {
        var value = defaultValue;
        if (floatDictionary.ContainsKey(key))
        {
            value = floatDictionary[key];
        }
        else
        {
            floatDictionary.Add(key, defaultValue);
        }
        return value;
    }

    //--------------------------------------------
    // STRING
    //--------------------------------------------

    public static void SetString(string key, string value)
    {
        if (stringDictionary.ContainsKey(key))
        {
            stringDictionary[key] = value;
        }
        else
        {
            stringDictionary.Add(key, value);
        }
    }

    /// <summary>
    /// With no default given, a missing key is stored as an empty string and saved that way.
    /// </summary>
    public static string GetString(string key, string defaultValue = "")
    {
        var value = defaultValue;
        if (stringDictionary.ContainsKey(key))
        {
            value = stringDictionary[key];
        }
        else
        {
            stringDictionary.Add(key, defaultValue);
        }
        return value;
    }

    /// <summary>
    /// Save writes member names as text through ToString, not their numbers. Renaming a member
    /// stops older saves that use the old name from loading, while reordering members leaves
    /// existing files readable.
    /// </summary>
    enum ValueType
    {
        INT,
        FLOAT,
        STRING,
        ULONG
    }
}
