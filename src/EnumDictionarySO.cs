/*
 * Lets an enum-keyed lookup be edited as a serialized list in a ScriptableObject and read through
 * a Dictionary. The dictionary is rebuilt from the list in OnValidate, and GetData and
 * GetDictionary read that rebuilt copy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EnumDictionarySO<TEnum, TData> : ScriptableObject where TEnum : Enum
{
    [SerializeField]
    private List<EnumKeyValuePair<TEnum, TData>> keyValuePairs = new List<EnumKeyValuePair<TEnum, TData>>();

    //This hides the Dictionary in the inspector
    [HideInInspector]
    private Dictionary<TEnum, TData> dictionary = new Dictionary<TEnum, TData>();

    private void OnValidate()
    {
        InitializeDictionary();
    }

    private void InitializeDictionary()
    {
        dictionary.Clear();

        foreach (var item in keyValuePairs)
        {
            // For a duplicate key the first entry wins; later ones are logged and skipped.
            if (!dictionary.ContainsKey(item.key))
            {
                dictionary[item.key] = item.value;
            }
            else
            {
                Debug.LogWarning($"Duplicate key found: {item.key}. Skipping...");
            }
        }
    }

    /// <summary>
    /// Returns the live instance, so edits by callers change later lookups.
    /// </summary>
    public Dictionary<TEnum, TData> GetDictionary()
    {
        return dictionary;
    }

    public TData GetData(TEnum key)
    {
        if (dictionary.ContainsKey(key))
        {
            return dictionary[key];
        }

        // A missing key returns the default of TData, such as null or 0, rather than throwing.
        return default;
    }

    public List<EnumKeyValuePair<TEnum, TData>> GetKeyValuePairs()
    {
        return keyValuePairs;
    }
}

[Serializable]
public class EnumKeyValuePair<TEnum, TData> where TEnum : Enum
{
    public TEnum key;
    public TData value;

    public EnumKeyValuePair(TEnum key, TData value)
    {
        this.key = key;
        this.value = value;
    }

}
