using System;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;

/// <summary>
/// Serializable save data structure for a single achievement
/// </summary>
[Serializable]
public class AchievementSaveData
{
    /// <summary>
    /// Matched against AchievementDefinition.achievementID; the empty default marks an entry that
    /// was never assigned an ID.
    /// </summary>
    public string achievementID;
    public bool isUnlocked;
    public int currentProgress; // For progress-based achievements
    public long unlockTimestamp; // Unix timestamp when unlocked (0 if not unlocked)
    
    public AchievementSaveData()
    {
        achievementID = "";
        isUnlocked = false;
        currentProgress = 0;
        unlockTimestamp = 0;
    }
    
    public AchievementSaveData(string id)
    {
        achievementID = id;
        isUnlocked = false;
        currentProgress = 0;
        unlockTimestamp = 0;
    }
}

/// <summary>
/// Serializable save data structure for all statistics tracking
/// </summary>
[Serializable]
public class StatisticsSaveData : ISerializationCallbackReceiver
{
    // Round Statistics
    public int totalRoundsPlayed;
    public int totalRoundsWon;
    public int roundsWonWithoutPowerUps;
    
    // Combat Statistics
    public int totalEnemiesDefeated;
    public int totalPointsEarned;
    
    // Region-Specific Statistics
    public int spaceLevelsCompleted;
    public int tundraLevelsCompleted;
    public int factoryLevelsCompleted;
    public int lavaLevelsCompleted;
    
    // Custom statistics dictionary for flexible tracking; JsonUtility skips dictionaries, so it is
    // saved as the two lists below
    public System.Collections.Generic.Dictionary<string, int> customStats;
    [SerializeField] private System.Collections.Generic.List<string> customStatKeys = new System.Collections.Generic.List<string>();
    [SerializeField] private System.Collections.Generic.List<int> customStatValues = new System.Collections.Generic.List<int>();
    
    public StatisticsSaveData()
    {
        totalRoundsPlayed = 0;
        totalRoundsWon = 0;
        roundsWonWithoutPowerUps = 0;
        totalEnemiesDefeated = 0;
        totalPointsEarned = 0;
        spaceLevelsCompleted = 0;
        tundraLevelsCompleted = 0;
        factoryLevelsCompleted = 0;
        lavaLevelsCompleted = 0;
        customStats = new System.Collections.Generic.Dictionary<string, int>();
    }

    public void OnBeforeSerialize()
    {
        customStatKeys = new System.Collections.Generic.List<string>(customStats.Keys);
        customStatValues = new System.Collections.Generic.List<int>(customStats.Values);
    }

    public void OnAfterDeserialize()
    {
        customStats = new System.Collections.Generic.Dictionary<string, int>();
        for (int i = 0; i < customStatKeys.Count; i++)
        {
            customStats[customStatKeys[i]] = customStatValues[i];
        }
    }
    
    /// <summary>
    /// Gets a specific statistic value by type
    /// </summary>
    public int GetStat(StatisticType type)
    {
        // Unknown types read as 0 here, and SetStat ignores them. Values in customStats are not
        // reachable through this pair.
        switch (type)
        {
            case StatisticType.TotalRoundsPlayed:
                return totalRoundsPlayed;
            case StatisticType.TotalRoundsWon:
                return totalRoundsWon;
            case StatisticType.RoundsWonWithoutPowerUps:
                return roundsWonWithoutPowerUps;
            case StatisticType.TotalEnemiesDefeated:
                return totalEnemiesDefeated;
            case StatisticType.TotalPointsEarned:
                return totalPointsEarned;
            case StatisticType.SpaceLevelsCompleted:
                return spaceLevelsCompleted;
            case StatisticType.TundraLevelsCompleted:
                return tundraLevelsCompleted;
            case StatisticType.FactoryLevelsCompleted:
                return factoryLevelsCompleted;
            case StatisticType.LavaLevelsCompleted:
                return lavaLevelsCompleted;
            default:
                return 0;
        }
    }
    
    /// <summary>
    /// Sets a specific statistic value by type
    /// </summary>
    public void SetStat(StatisticType type, int value)
    {
        switch (type)
        {
            case StatisticType.TotalRoundsPlayed:
                totalRoundsPlayed = value;
                break;
            case StatisticType.TotalRoundsWon:
                totalRoundsWon = value;
                break;
            case StatisticType.RoundsWonWithoutPowerUps:
                roundsWonWithoutPowerUps = value;
                break;
            case StatisticType.TotalEnemiesDefeated:
                totalEnemiesDefeated = value;
                break;
            case StatisticType.TotalPointsEarned:
                totalPointsEarned = value;
                break;
            case StatisticType.SpaceLevelsCompleted:
                spaceLevelsCompleted = value;
                break;
            case StatisticType.TundraLevelsCompleted:
                tundraLevelsCompleted = value;
                break;
            case StatisticType.FactoryLevelsCompleted:
                factoryLevelsCompleted = value;
                break;
            case StatisticType.LavaLevelsCompleted:
                lavaLevelsCompleted = value;
                break;
        }
    }
}

/// <summary>
/// Root save data structure containing all achievement and statistics progress
/// </summary>
[Serializable]
public class UnlockSaveData
{
    public System.Collections.Generic.List<AchievementSaveData> achievements;
    public StatisticsSaveData statistics;
    public long lastSaveTimestamp;
    public int saveVersion; // For future compatibility if save format changes
    
    /// <summary>
    /// A fresh instance has an empty list and zeroed statistics, ready to be used when
    /// LoadUnlockData returns null.
    /// </summary>
    public UnlockSaveData()
    {
        achievements = new System.Collections.Generic.List<AchievementSaveData>();
        statistics = new StatisticsSaveData();
        lastSaveTimestamp = 0;
        saveVersion = 1;
    }
}

/// <summary>
/// Static utility class for handling encrypted save/load operations
/// </summary>
public static class AchievementPersistence
{
    // Save file location and configuration
    private const string SAVE_DIRECTORY = "SaveData";
    private const string SAVE_FILE_NAME = "unlocks_encrypted.dat";
    /// <summary>
    /// Encryption and decryption both derive the key and IV from this passphrase and salt, so
    /// changing either makes every existing save file fail to decrypt and load as null.
    /// </summary>
    private const string ENCRYPTION_PASSPHRASE = "ENCRYPTION_PASSPHRASE_PLACEHOLDER";
    private const string ENCRYPTION_SALT = "ENCRYPTION_SALT_PLACEHOLDER";
    
    /// <summary>
    /// Gets the full path to the save file
    /// </summary>
    private static string SaveFilePath
    {
        get
        {
            // Resolves to <persistentDataPath>/SaveData/unlocks_encrypted.dat; the SaveData folder
            // is created on first save.
            return Path.Combine(Application.persistentDataPath, SAVE_DIRECTORY, SAVE_FILE_NAME);
        }
    }
    
    /// <summary>
    /// Saves unlock data to encrypted file
    /// </summary>
    /// <param name="data">Unlock data to save</param>
    /// <returns>True if save was successful</returns>
    public static bool SaveUnlockData(UnlockSaveData data)
    {
        // Any failure, including a null argument, is logged and reported as false rather than
        // thrown, so callers must check the return value.
        try
        {
            // Update timestamp
            data.lastSaveTimestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            
            // Serialize to JSON
            string json = JsonUtility.ToJson(data, true);
            
            // Encrypt
            byte[] encryptedData = EncryptString(json);
            
            // Ensure directory exists
            string directory = Path.GetDirectoryName(SaveFilePath);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            
            // Save to file
            File.WriteAllBytes(SaveFilePath, encryptedData);
            
            Debug.Log("Achievement data saved successfully to: " + SaveFilePath);
            return true;
        }
        catch (Exception e)
        {
            Debug.LogError("Failed to save achievement data: " + e.Message + "\n" + e.StackTrace);
            return false;
        }
    }
    
    /// <summary>
    /// Loads unlock data from encrypted file
    /// </summary>
    /// <returns>Loaded data, or null if load failed</returns>
    public static UnlockSaveData LoadUnlockData()
    {
        try
        {
            // Returns null for a missing, undecryptable or unparseable file alike; callers treat
            // null as "start from fresh data".
            if (!File.Exists(SaveFilePath))
            {
                Debug.Log("No save file found. This is normal for first-time players.");
                return null;
            }
            
            // Read encrypted data
            byte[] encryptedData = File.ReadAllBytes(SaveFilePath);
            
            // Decrypt
            string json = DecryptToString(encryptedData);
            
            // Deserialize from JSON
            UnlockSaveData data = JsonUtility.FromJson<UnlockSaveData>(json);
            
            if (data == null)
            {
                Debug.LogWarning("Failed to deserialize save data - file may be corrupted");
                return null;
            }
            
            Debug.Log($"Achievement data loaded successfully. Version: {data.saveVersion}, Achievements: {data.achievements.Count}");
            return data;
        }
        catch (CryptographicException e)
        {
            Debug.LogError("Failed to decrypt save file - file may be corrupted or tampered with: " + e.Message);
            return null;
        }
        catch (Exception e)
        {
            Debug.LogError("Failed to load achievement data: " + e.Message + "\n" + e.StackTrace);
            return null;
        }
    }
    
    /// <summary>
    /// Deletes the save file (for testing/debugging)
    /// </summary>
    /// <returns>True if deletion was successful</returns>
    public static bool DeleteSaveData()
    {
        try
        {
            if (File.Exists(SaveFilePath))
            {
                File.Delete(SaveFilePath);
                Debug.Log("Achievement save data deleted successfully");
                return true;
            }
            else
            {
                Debug.LogWarning("No save file to delete");
                return false;
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Failed to delete save data: " + e.Message);
            return false;
        }
    }
    
    /// <summary>
    /// Checks if a save file exists
    /// </summary>
    /// <returns>True if save file exists</returns>
    public static bool SaveFileExists()
    {
        return File.Exists(SaveFilePath);
    }
    
    /// <summary>
    /// Gets the save file path for display purposes
    /// </summary>
    /// <returns>Full path to save file</returns>
    public static string GetSaveFilePath()
    {
        return SaveFilePath;
    }
    
    #region Encryption Methods
    
    /// <summary>
    /// Derives encryption key and IV from passphrase and salt
    /// </summary>
    /// <param name="key">Derived encryption key</param>
    /// <param name="iv">Derived initialization vector</param>
    private static void DeriveKeyAndIV(out byte[] key, out byte[] iv)
    {
        // The iteration count and the order of the two GetBytes calls are part of the file format.
        // Changing them, or taking the IV before the key, gives different bytes and older saves
        // stop decrypting.
        using (var derivation = new Rfc2898DeriveBytes(ENCRYPTION_PASSPHRASE, System.Text.Encoding.UTF8.GetBytes(ENCRYPTION_SALT), 1000))
        {
            // The first 32 derived bytes become the key and the next 16 the IV, so every save uses
            // the same IV.
            key = derivation.GetBytes(32); // 256 bits for AES-256
            iv = derivation.GetBytes(16);  // 128 bits for AES
        }
    }
    
    /// <summary>
    /// Encrypts a string using AES encryption
    /// </summary>
    /// <param name="plainText">Text to encrypt</param>
    /// <returns>Encrypted bytes</returns>
    private static byte[] EncryptString(string plainText)
    {
        DeriveKeyAndIV(out byte[] key, out byte[] iv);
        
        using (var aes = Aes.Create())
        {
            aes.Key = key;
            aes.IV = iv;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            
            var encryptor = aes.CreateEncryptor(aes.Key, aes.IV);
            
            using (var msEncrypt = new MemoryStream())
            {
                using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                {
                    // Disposing the writer also closes the CryptoStream, which writes the final
                    // padded block. The array must be read after this block, or the file would be
                    // truncated and fail to decrypt.
                    using (var swEncrypt = new StreamWriter(csEncrypt))
                    {
                        swEncrypt.Write(plainText);
                    }
                    // ToArray still works on the closed MemoryStream and returns the full
                    // ciphertext.
                    return msEncrypt.ToArray();
                }
            }
        }
    }
    
    /// <summary>
    /// Decrypts bytes to string using AES encryption
    /// </summary>
    /// <param name="cipherText">Encrypted bytes</param>
    /// <returns>Decrypted text</returns>
    private static string DecryptToString(byte[] cipherText)
    {
        DeriveKeyAndIV(out byte[] key, out byte[] iv);
        
        using (var aes = Aes.Create())
        {
            aes.Key = key;
            aes.IV = iv;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            
            var decryptor = aes.CreateDecryptor(aes.Key, aes.IV);
            
            using (var msDecrypt = new MemoryStream(cipherText))
            {
                using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                {
                    using (var srDecrypt = new StreamReader(csDecrypt))
                    {
                        // This decodes with UTF-8 by default, which matches the encoding
                        // StreamWriter used when encrypting.
                        return srDecrypt.ReadToEnd();
                    }
                }
            }
        }
    }
    
    #endregion
}
