/*
 * Lets Unity's JsonUtility read and write lists and arrays by wrapping them in a serializable
 * object, because JsonUtility cannot take a bare array at the top level. The JSON must therefore
 * have the shape {"List":[...]} or {"Array":[...]}.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Array Json Impl:
/// https://docs.unity3d.com/ScriptReference/JsonUtility.FromJson.html
/// </summary>
public class T6JsonArrayHelper
{
    [System.Serializable]
    private class Wrapper<T>
    {
        // Note, only 1 field will be loaded at once
        public List<T> List;
        /// <summary>
        /// Each reader returns only its own field. JSON written with the List overload must be read
        /// with FromJson, and JSON written with the array overload must be read with FromJsonArray.
        /// </summary>
        public T[] Array;
    }

    static public List<T> FromJson<T>(string json)
    {
        Wrapper<T> w = JsonUtility.FromJson<Wrapper<T>>(json);
        return w.List;
    }

    static public T[] FromJsonArray<T>(string json)
    {
        Wrapper<T> w = JsonUtility.FromJson<Wrapper<T>>(json);
        return w.Array;
    }

    static public string ToJson<T>(List<T> List)
    {
        Wrapper<T> w = new Wrapper<T>();
        w.List = List;
        return JsonUtility.ToJson(w);
    }

    static public string ToJson<T>(T[] Array)
    {
        Wrapper<T> w = new Wrapper<T>();
        w.Array = Array;
        return JsonUtility.ToJson(w);
    }
}
