/*
 * Serves localized strings from a static key-to-text table that loads on first use. The table
 * merges a default file and a language file from Resources, with later entries overriding earlier
 * ones. Localize returns the key itself when no entry exists, and Write saves the whole table as
 * the language's JSON file under Assets/Resources.
 */
using System.Collections.Generic;
using UnityEngine;

public class T6Localization
{
    private static Dictionary<string,string> _Values;

    public static string Localize(string Key)
    {
        if (Values.ContainsKey(Key))
            return Values[Key];
        return Key;
    }

    public static string FormattedLocalize(string Key, params object[] Args)
    {
        // The key is localized first and then formatted, so a missing key such as "Score {0}" is
        // itself used as the format string.
        return string.Format(Localize(Key), Args);
    }

    public static Dictionary<string,string> Values
    {
        get
        {
            // An empty table counts as unloaded, so if both files are missing or empty, every
            // access reads them again.
            if(_Values == null || _Values.Count == 0)
            {
                Read();
            }
            return _Values;
        }
    }

    public static void Read()
    {
        _Values = new Dictionary<string, string>();
        TextAsset BaseLoc 
            = Resources.Load<TextAsset>("Localization/Default/"+GetLanguage());

        TextAsset Loc 
            = Resources.Load<TextAsset>("Localization/"+GetLanguage());

        // The default file is merged first, so entries in the language file override it.
        if(BaseLoc)
        {
            AppendFile(ref _Values, BaseLoc.text);
            
        }
        if(Loc)
        {
            AppendFile(ref _Values, Loc.text);
          
        }
    }

    public static void AppendFile(ref Dictionary<string,string> Target,
        string Json)
    {
        T6LocalizationData[] Data = T6JsonArrayHelper
            .FromJsonArray<T6LocalizationData>(Json);

        foreach (T6LocalizationData Localization in Data)
        {
            // Indexer assignment makes a repeated key keep its last value, where Add would throw.
            Target[Localization.Key] = Localization.Value;
        }
    }

    public static void Write()
    {
        string Path 
            = "Assets/Resources/Localization/"+GetLanguage()+".json";
        // Reading Values here may trigger a Read before the array is sized.
        T6LocalizationData[] Data = new T6LocalizationData[Values.Count];
        int i = 0;
        foreach(KeyValuePair<string,string> Pair in Values)
        {
            Data[i] = new T6LocalizationData()
            {
                Key = Pair.Key,
                Value = Pair.Value
            };
            i++;
        }
        
        string Json = T6JsonArrayHelper.ToJson<T6LocalizationData>(Data);
        T6IO.CheckAndWriteJsonFile(Path, Json);
    }

    public static string GetLanguage()
    {
        return "English";
    }
}
