/*
 * Level table singleton keyed by character and level. SaveData clears both maps and reloads them
 * from JSON, skipping null rows; a later row with the same key replaces an earlier one. It also
 * records each character's highest level, so FindMaxLevel answers without scanning the rows.
 */
using System;
using System.Collections.Generic;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 角色等級表：每個角色每一級的升級所需經驗（EXP）與血量（HP）
    /// </summary>
    public class CharacterLevelTable : Singleton<CharacterLevelTable>
    {
        private readonly Dictionary<(int, int), CharacterLevelClass> _dict = new Dictionary<(int, int), CharacterLevelClass>();
        private readonly Dictionary<int, int> _maxLevel = new Dictionary<int, int>();

        public void SaveData(string data)
        {
            _dict.Clear();
            _maxLevel.Clear();
            foreach (var row in TableJson.DeserializeList<CharacterLevelClass>(data, nameof(CharacterLevelTable)))
            {
                if (row == null) continue;
                _dict[(row.CHARACTERS_ID, row.LEVEL)] = row;
                // FindMaxLevel gives 0 for a character not seen yet, so the first row sets the
                // maximum. E.g. rows at levels 3, 1, 5 leave the maximum at 5.
                _maxLevel[row.CHARACTERS_ID] = Math.Max(row.LEVEL, FindMaxLevel(row.CHARACTERS_ID));
            }
        }

        public CharacterLevelClass FindDataByID(int characterID, int level)
        {
            // Returns null when that character and level pair is missing.
            return _dict.TryGetValue((characterID, level), out var row) ? row : null;
        }

        /// <summary>沒有資料的角色回傳 0</summary>
        public int FindMaxLevel(int characterID)
        {
            return _maxLevel.TryGetValue(characterID, out int max) ? max : 0;
        }
    }

    [Serializable]
    public class CharacterLevelClass
    {
        public int CHARACTERS_ID;
        public int LEVEL;
        public int EXP;
        public int HP;
    }
}
