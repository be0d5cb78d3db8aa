using System;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Saves and loads data as XML files in the persistent data folder.
/// </summary>
public static class Storage
{
    public static void Save<T>(ref T data, string file) where T : StorageData
    {
        Directory.CreateDirectory(Application.persistentDataPath);
        using (FileStream stream = File.Create(Path.Combine(Application.persistentDataPath, file)))
        {
            new XmlSerializer(typeof(T)).Serialize(stream, data);
        }
    }

    /// <summary>
    /// Keeps data as it is when the file is missing or unreadable.
    /// </summary>
    public static void Load<T>(ref T data, string file) where T : StorageData
    {
        string path = Path.Combine(Application.persistentDataPath, file);
        if (!File.Exists(path))
        {
            return;
        }
        try
        {
            using (FileStream stream = File.OpenRead(path))
            {
                data = (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Can't load " + file + ": " + e.Message);
        }
    }
}
