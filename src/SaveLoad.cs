/*
 * Keeps each level's save data in a dictionary keyed by level number, which Levels fills from the
 * file on first use. Readers and writers both go through GetLevel, which adds a default entry for
 * an unknown level. Each writer changes one field, then Save rewrites the whole file as lines of
 * "number record_ms timeattack token", with badges written as 1 or 0.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Save data of each level: time record in ms (-1 when never finished), time-attack badge and
/// hidden-token badge. Kept in one file in persistentDataPath, a line per level; every call loads
/// it first if Load has not run yet.
/// </summary>
public static class SaveLoad {
    class LevelSave {
        public int Record_ms = -1;
        public bool TimeAttackBadge;
        public bool HiddenTokenBadge;
    }

    static Dictionary<int, LevelSave> levels;

    static string SaveFilePath {
        get { return Path.Combine(Application.persistentDataPath, "savedata.txt"); }
    }

    public static void Load() {
        levels = new Dictionary<int, LevelSave>();
        // With no file the dictionary stays empty, so every level reads as unfinished with no
        // badges.
        if (!File.Exists(SaveFilePath)) {
            return;
        }

        foreach (string line in File.ReadAllLines(SaveFilePath)) {
            string[] fields = line.Split(' ');
            // The line "3 12500 1 0" stores level 3 with a 12500 ms record, the time-attack badge
            // and no token badge. A repeated level number keeps its last line, and a line with
            // fewer than four fields throws.
            levels[int.Parse(fields[0])] = new LevelSave {
                Record_ms = int.Parse(fields[1]),
                TimeAttackBadge = fields[2] == "1",
                HiddenTokenBadge = fields[3] == "1"
            };
        }
    }

    static void Save() {
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllLines(SaveFilePath, levels.Select(l => l.Key + " " + l.Value.Record_ms + " " +
                                                            (l.Value.TimeAttackBadge ? 1 : 0) + " " +
                                                            (l.Value.HiddenTokenBadge ? 1 : 0)));
    }

    static Dictionary<int, LevelSave> Levels {
        get {
            if (levels == null) {
                Load();
            }

            return levels;
        }
    }

    static LevelSave GetLevel(int levelNumber) {
        LevelSave level;
        if (!Levels.TryGetValue(levelNumber, out level)) {
            level = new LevelSave();
            // The default entry stays in memory and is written by the next Save, so merely reading
            // a level can add a "-1 0 0" line.
            levels[levelNumber] = level;
        }

        return level;
    }

    public static int LoadLevelTimeRecord_ms(int levelNumber) {
        return GetLevel(levelNumber).Record_ms;
    }

    public static void SaveLevelTimeRecord_ms(int levelNumber, int time_ms) {
        // The time is stored as given, with no comparison against an earlier record.
        GetLevel(levelNumber).Record_ms = time_ms;
        Save();
    }

    public static void SaveLevelTimeAttackBadge(int levelNumber) {
        GetLevel(levelNumber).TimeAttackBadge = true;
        Save();
    }

    public static void SaveLevelHiddenTokenBadge(int levelNumber) {
        GetLevel(levelNumber).HiddenTokenBadge = true;
        Save();
    }

    // A stored record is the only mark of completion.
    public static bool PlayerHasCompletionBadgeOnLevel(int levelNumber) {
        return GetLevel(levelNumber).Record_ms >= 0;
    }

    public static bool PlayerHasTimeAttackBadgeOnLevel(int levelNumber) {
        return GetLevel(levelNumber).TimeAttackBadge;
    }

    public static bool PlayerHasHiddenTokenBadgeOnLevel(int levelNumber) {
        return GetLevel(levelNumber).HiddenTokenBadge;
    }

    public static int GetBadgeCount() {
        // Each level adds up to three. A 9000 ms record with the time-attack badge and no token
        // counts 2, and badges count even where the record is -1.
        return Levels.Values.Sum(l => (l.Record_ms >= 0 ? 1 : 0) + (l.TimeAttackBadge ? 1 : 0) + (l.HiddenTokenBadge ? 1 : 0));
    }

    public static void DeleteSaveData() {
        levels = new Dictionary<int, LevelSave>();
        File.Delete(SaveFilePath);
    }
}
