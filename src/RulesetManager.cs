/*
 * Keeps one persistent instance that serves the combined list of predefined and custom rulesets.
 * Custom rulesets are cached in memory from RulesetPersistence and reloaded after every save or
 * delete and whenever the game exits to the main menu, so the cache follows the index file.
 * Predefined rulesets keep their last-used times in a separate name-to-ticks file.
 * GetAllRulesetsWithMRU reads that file back and copies the times onto each predefined ruleset
 * before returning the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class RulesetManager : MonoBehaviour
{
    public static RulesetManager Instance { get; private set; }
    
    /// <summary>
    /// Relative to Application.persistentDataPath, in the same CustomRulesets folder as the custom
    /// ruleset index.
    /// </summary>
    private const string MRU_FILE = "CustomRulesets/ruleset_mru.json";

    [SerializeField]
    private List<Ruleset> predefinedRulesets;
    
    /// <summary>
    /// Maps a predefined ruleset name to the DateTime ticks of its last use; in-memory changes stay
    /// here until SaveMRUTimestamps writes them.
    /// </summary>
    private Dictionary<string, long> _predefinedRulesetMRU = new Dictionary<string, long>();

    private List<SerializableRuleset> customRulesets = new List<SerializableRuleset>(0);

    private void Awake()
    {
        // A second copy of this object destroys itself, so the first instance and its cache stay
        // in use.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private void Start()
    {
        LoadCustomRulesets();
        PauseMenuUIManager.OnPauseMenuTriggeredExitToMainMenu += HandleGameEnding;
        LevelManager.OnGameEndedExitToMainMenu += HandleGameEnding;
    }

    private void OnDestroy()
    {
        PauseMenuUIManager.OnPauseMenuTriggeredExitToMainMenu -= HandleGameEnding;
        LevelManager.OnGameEndedExitToMainMenu -= HandleGameEnding; 
    }

    private void HandleGameEnding()
    {
        LoadCustomRulesets();
    }

    /// <summary>
    /// Replaces the cache with a fresh list from disk; references to earlier cached rulesets are
    /// not updated.
    /// </summary>
    public void LoadCustomRulesets()
    {
        customRulesets = RulesetPersistence.LoadAll();
    }

    public void AddCustomRuleset(SerializableRuleset ruleset, string oldName)
    {
        RulesetPersistence.SaveRuleset(ruleset, oldName);
        LoadCustomRulesets();
    }

    public void DeleteCustomRuleset(string name)
    {
        RulesetPersistence.DeleteRuleset(name);
        LoadCustomRulesets();
    }

    /// <summary>
    /// Lazily yields the predefined rulesets first, then the cached custom ones, without refreshing
    /// either.
    /// </summary>
    public IEnumerable<IRulesetData> GetAllRulesets()
    {
        foreach (var r in predefinedRulesets) yield return r;
        foreach (var r in customRulesets) yield return r;
    }

    public SerializableRuleset FindCustomRulesetFromName(string rulesetName)
    {
        // Returns the first cached ruleset with exactly that name, or null when none matches.
        return customRulesets.Find(r => r.rulesetName == rulesetName);
    }

    private void LoadMRUTimestamps()
    {
        string path = Path.Combine(Application.persistentDataPath, MRU_FILE);
        if (File.Exists(path))
        {
            string json = File.ReadAllText(path);
            SerializableDictionary dict = JsonUtility.FromJson<SerializableDictionary>(json);
            // A file that parses to null leaves the previously loaded timestamps untouched.
            if (dict != null)
            {
                _predefinedRulesetMRU = dict.ToDictionary();
            }
        }
        else
        {
            _predefinedRulesetMRU = new Dictionary<string, long>();
        }
    }

    public void SaveMRUTimestamps()
    {
        string path = Path.Combine(Application.persistentDataPath, MRU_FILE);
        string json = JsonUtility.ToJson(new SerializableDictionary(_predefinedRulesetMRU));
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, json);
    }

    /// <summary>
    /// Changes memory only; if the file exists, the next GetAllRulesetsWithMRU reloads it and this
    /// change is lost unless SaveMRUTimestamps ran first.
    /// </summary>
    public void UpdatePredefinedMRU(string rulesetName, DateTime lastUsed)
    {
        _predefinedRulesetMRU[rulesetName] = lastUsed.Ticks;
    }

    public List<IRulesetData> GetAllRulesetsWithMRU()
    {
        // Reloads from disk on every call, so the returned times reflect the last save.
        LoadMRUTimestamps();
        
        var allRulesets = GetAllRulesets().ToList();

        foreach (var ruleset in allRulesets)
        {
            // Custom rulesets already carry lastUsedTicks from their saved data; only the others
            // take times from the MRU map, and a name missing from it gets DateTime.MinValue,
            // meaning never used.
            if (ruleset is not SerializableRuleset)
            {
                if (_predefinedRulesetMRU.TryGetValue(ruleset.RulesetName, out long ticks))
                {
                    ruleset.LastUsed = new DateTime(ticks);
                }
                else
                {
                    ruleset.LastUsed = DateTime.MinValue;
                }
            }
        }
        
        return allRulesets;
    }
    
    public void UpdatePredefinedRulesetLastUsed(string rulesetName, DateTime lastUsed)
    {
        _predefinedRulesetMRU[rulesetName] = lastUsed.Ticks;
        SaveMRUTimestamps();
    }
    
    public void UpdateCustomRulesetLastUsed(SerializableRuleset ruleset, DateTime lastUsed)
    {
        ruleset.LastUsed = lastUsed;
        RulesetPersistence.SaveRuleset(ruleset, ruleset.rulesetName);
    }
    
    /// <summary>
    /// JsonUtility cannot serialize a Dictionary, so the map is stored as two parallel lists in
    /// which keys[i] pairs with values[i].
    /// </summary>
    [System.Serializable]
    private class SerializableDictionary {
        public List<string> keys = new List<string>();
        public List<long> values = new List<long>();
        public SerializableDictionary() {}
        public SerializableDictionary(Dictionary<string, long> dict) {
            keys = dict.Keys.ToList();
            values = dict.Values.ToList();
        }
        public Dictionary<string, long> ToDictionary() {
            var dict = new Dictionary<string, long>();
            for (int i = 0; i < keys.Count; i++) dict[keys[i]] = values[i];
            return dict;
        }
    }
}
