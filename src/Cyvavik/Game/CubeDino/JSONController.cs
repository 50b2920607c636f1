/*
 * Persists objects as JSON files named after a key in Unity's persistent data folder. Save writes
 * an object out, and Load reads a file back into an existing instance. If Load fails for any
 * reason, it writes the current value instead, so the first load of a key leaves a file holding
 * the defaults.
 */
using UnityEngine;
using System.IO;

namespace Cyvavik.Game.CubeDino
{
    public static class JSONController
    {
        public static void Save(object item, string name)
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(Application.persistentDataPath + "/" + name + ".json", ToJson(item));
        }
        public static void Load<T>(ref T item, string name)
        {
            try
            {
                // The value is boxed into t so that FromJsonOverwrite fills in fields on one
                // object, which is then cast back and assigned to the caller's variable.
                object t = item;
                string s = File.ReadAllText(Application.persistentDataPath + "/" + name + ".json");
                FromJson(ref t, s);
                item = (T)t;
            }
            catch
            {
                // Any exception ends up here, such as a missing file or unreadable JSON, and item
                // keeps its incoming value.
                Save(item, name);
            }
        }
        public static string ToJson(object item)
        {
            return JsonUtility.ToJson(item);
        }
        public static void FromJson<T>(ref T item, string json)
        {
            // Same box, overwrite and unbox round trip as in Load, so the overwritten result
            // reaches the caller through ref.
            object t = item;
            JsonUtility.FromJsonOverwrite(json, t);
            item = (T)t;
        }
    }
}
