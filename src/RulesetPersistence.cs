/*
 * Stores every custom ruleset together in one JSON index file under the persistent data folder.
 * Each save or delete reads the whole list, edits it and rewrites the file.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class RulesetPersistence
{
    private static readonly string SaveFolder = Path.Combine(Application.persistentDataPath, "CustomRulesets");
    private static readonly string IndexFile = Path.Combine(SaveFolder, "ruleset_list.json");

    [System.Serializable]
    private class RulesetListWrapper
    {
        public List<SerializableRuleset> rulesets = new List<SerializableRuleset>();
    }
    
    /// <summary>
    /// With oldName set, entries under oldName are removed, so a rename replaces the old entry;
    /// otherwise any entry already using the ruleset's name is replaced. The saved ruleset is
    /// appended, so an edited ruleset moves to the end of the list.
    /// </summary>
    public static void SaveRuleset(SerializableRuleset ruleset, string oldName = null)
    {
        if (!Directory.Exists(SaveFolder))
        {
            Directory.CreateDirectory(SaveFolder);
        }

        var rulesets = LoadAll();
        
        if (!string.IsNullOrEmpty(oldName))
        {
            rulesets.RemoveAll(r => r.rulesetName == oldName);
        }
        else
        {
            rulesets.RemoveAll(r => r.rulesetName == ruleset.rulesetName);
        }
        
        rulesets.Add(ruleset);

        var wrapper = new RulesetListWrapper { rulesets = rulesets };
        var json = JsonUtility.ToJson(wrapper, true);
        File.WriteAllText(IndexFile, json);
    }

    public static List<SerializableRuleset> LoadAll()
    {
        // A missing file, or JSON that yields no wrapper or list, gives an empty list rather than
        // null.
        if (!File.Exists(IndexFile)) return new List<SerializableRuleset>();
        var json = File.ReadAllText(IndexFile);
        var wrapper = JsonUtility.FromJson<RulesetListWrapper>(json);
        return wrapper?.rulesets ?? new List<SerializableRuleset>();
    }

    public static void DeleteRuleset(string name)
    {
        var rulesets = LoadAll();
        // Removes every entry with that name; an unknown name rewrites the file unchanged.
        rulesets.RemoveAll(r => r.rulesetName == name);
        var wrapper = new RulesetListWrapper { rulesets = rulesets };
        var json = JsonUtility.ToJson(wrapper, true);
        File.WriteAllText(IndexFile, json);
    }
}
