/*
 * Keeps the player's difficulty, each level's start and completion times, and the codes of remarks
 * already shown, and persists them in PlayerPrefs. Both lists are stored under fixed keys as
 * Base64 text of BinaryFormatter output. The constructor reads all three values back, falling back
 * to Easy and to empty lists. Changes live only in memory until StoreProgress runs, which
 * LevelCompleted calls itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.Serialization;

// Remembering all the completed levels
public class PlayerProgress {

    public Game_Difficulty GameDifficulty;
    const string TypeGameDifficulty = "GameDifficulty";

    /// <summary>
    /// Holds an entry for every level ever started, completed or not. A level counts as completed
    /// when its Completed time is later than DateTime.MinValue.
    /// </summary>
    List<LevelCompletion> CompletedLevels;
    const string TypeCompletedLevels = "CompletedLevels";
    /// <summary>
    /// Codes of remarks already shown. Remarked does not check for duplicates.
    /// </summary>
    private List<string> RemarkedRemarks;
    public const string TypeRemarkedRemarks = "RemarkedRemarks";
    
    public PlayerProgress() {
        if (PlayerPrefs.HasKey(TypeGameDifficulty)) {
            this.GameDifficulty = (Game_Difficulty) PlayerPrefs.GetInt(TypeGameDifficulty);    
        } else {
            this.GameDifficulty = Game_Difficulty.Easy;
        }

        if (PlayerPrefs.HasKey(TypeCompletedLevels)) {
            // Decoding returns null on any error, and then the list starts empty.
            this.CompletedLevels = DeserializeLevelCompletionList(PlayerPrefs.GetString(TypeCompletedLevels)) ?? new List<LevelCompletion>();
        } else {
            this.CompletedLevels = new List<LevelCompletion>();
        }

        ReloadRemarkedRemarks();
    }

    /// <summary>
    /// Replaces the in-memory list with the stored one, so remarks added since the last
    /// StoreProgress are dropped.
    /// </summary>
    public void ReloadRemarkedRemarks() {
        if (PlayerPrefs.HasKey(TypeRemarkedRemarks)) {
            this.RemarkedRemarks = DeserializeRemarkedRemarks(PlayerPrefs.GetString(TypeRemarkedRemarks)) ?? new List<string>();
        } else {
            this.RemarkedRemarks = new List<string>();
        }
    }

    /// <summary>
    /// The in-memory GameDifficulty keeps its value and only its stored key is removed, so the next
    /// StoreProgress writes it back.
    /// </summary>
    public void ClearProgress() {
        this.CompletedLevels.Clear();
        this.RemarkedRemarks.Clear();
        PlayerPrefs.DeleteKey(TypeGameDifficulty);
        PlayerPrefs.DeleteKey(TypeCompletedLevels);
        PlayerPrefs.DeleteKey(TypeRemarkedRemarks);
    }
    
    // Call This after every completed level to save player status
    public void StoreProgress() {
        PlayerPrefs.SetInt(TypeGameDifficulty, (int)this.GameDifficulty);
        PlayerPrefs.SetString(TypeCompletedLevels, SerializeLevelCompletionList(this.CompletedLevels));
        PlayerPrefs.SetString(TypeRemarkedRemarks, SerializeRemarkedRemarks(this.RemarkedRemarks));
    }

    public bool HasRemarked(string code) {
        return RemarkedRemarks.Contains(code);
    }

    public void Remarked(string code) {
        RemarkedRemarks.Add(code);
    }

    string SerializeLevelCompletionList(List<LevelCompletion> list) {
        BinaryFormatter binForm = new BinaryFormatter();
        byte[] bytes;
        using (MemoryStream memStream = new MemoryStream()) {
            binForm.Serialize(memStream, list);
            bytes = memStream.ToArray();
        }
        return Convert.ToBase64String(bytes);
    }

    /// <summary>
    /// Returns null for an empty string, for bad Base64 or data, or for a payload of another type,
    /// since as yields null. Errors are logged, not thrown.
    /// </summary>
    List<LevelCompletion> DeserializeLevelCompletionList(string text) {
        try {
            if (!string.IsNullOrEmpty(text)) {
                byte[] bytes = Convert.FromBase64String(text);
                BinaryFormatter binForm = new BinaryFormatter();
                using (var memStream = new MemoryStream()) {
                    memStream.Write(bytes, 0, bytes.Length);
                    memStream.Seek(0, SeekOrigin.Begin);
                    return binForm.Deserialize(memStream) as List<LevelCompletion>;
                }
            }
        }
        catch (Exception exception) {
            Debug.LogException(exception);
        }
        return null;
    }
    
    /// <summary>
    /// Decodes the list of remark codes the same way the level list is decoded.
    /// </summary>
    List<string> DeserializeRemarkedRemarks(string text) {
        try {
            if (!string.IsNullOrEmpty(text)) {
                byte[] bytes = Convert.FromBase64String(text);
                BinaryFormatter binForm = new BinaryFormatter();
                using (var memStream = new MemoryStream()) {
                    memStream.Write(bytes, 0, bytes.Length);
                    memStream.Seek(0, SeekOrigin.Begin);
                    return binForm.Deserialize(memStream) as List<string>;
                }
            }
        }
        catch (Exception exception) {
            Debug.LogException(exception);
        }
        return null;
    }

    string SerializeRemarkedRemarks(List<string> list) {
        BinaryFormatter binForm = new BinaryFormatter();
        byte[] bytes;
        using (MemoryStream memStream = new MemoryStream()) {
            binForm.Serialize(memStream, list);
            bytes = memStream.ToArray();
        }
        return Convert.ToBase64String(bytes);
    }
    /// <summary>
    /// Restarting a level overwrites only its start time and keeps any earlier completion time.
    /// </summary>
    public void LevelStarted(int level, DateTime started) {
        LevelCompletion completedLevel = GetExistingCompletedLevel(level);
        if (completedLevel != null) {
            completedLevel.Started = started;
        } else {
            completedLevel = new LevelCompletion();
            completedLevel.Level = level;
            completedLevel.Started = started;
            CompletedLevels.Add(completedLevel);
        }
        // Reloading here drops any remarks added since the last save.
        ReloadRemarkedRemarks();
    }

    /// <summary>
    /// The entry should come from this object's list, for example via GetExistingCompletedLevel, so
    /// the change is the one saved. A null entry throws.
    /// </summary>
    public void LevelCompleted(LevelCompletion levelCompletion, DateTime completed) {
        if (levelCompletion != null) {
            levelCompletion.Completed = completed;
            StoreProgress();    // Automatically Save It
        } else {
            throw new ArgumentOutOfRangeException("level");
        }
    }

    public bool HasStarted() {
        // True once level 1 has an entry, even if it was never completed.
        return GetExistingCompletedLevel(1) != null;
    }

    public bool HasCompleted(int pLevel) {
        return GetCompletedLevels().Any((LevelCompletion l) => l.Level == pLevel);
    }

    public List<LevelCompletion> GetCompletedLevels() {
        return CompletedLevels.Where((LevelCompletion l) => l.Completed > DateTime.MinValue).ToList();
    }
    
    /// <summary>
    /// Returns the first entry with that level number, or null.
    /// </summary>
    public LevelCompletion GetExistingCompletedLevel(int level) {
        foreach (var c in CompletedLevels) {
            if (c.Level == level) {
                return c;
            }
        }
        return null;
    }

    // For skipping
    public int GetLastCompletedNonCustomLevel() {
        int last = 0;
        foreach (var c in CompletedLevels) {
            // Level 16 is skipped. With completed levels 3, 5 and 16 the result is 5, and with
            // none it is 0.
            if (c.Completed > DateTime.MinValue && c.Level > last && c.Level != 16) {
                last = c.Level;
            }
        }
        return last;
    }
    
}
