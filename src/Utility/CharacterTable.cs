/*
 * Character table singleton. SaveData replaces the map with rows deserialized from JSON and keyed
 * by CHARACTERS_ID, so a duplicate ID keeps its last row. A null deserialization result leaves the
 * table empty. FindDataByID returns null for unknown IDs.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 角色表（spec|list 的 Character 列）
    /// </summary>
    public class CharacterTable : Singleton<CharacterTable>
    {
        private readonly Dictionary<int, CharacterClass> _dict = new Dictionary<int, CharacterClass>();

        public void SaveData(string json)
        {
            _dict.Clear();
            foreach (var row in JsonConvert.DeserializeObject<List<CharacterClass>>(json) ?? new List<CharacterClass>())
            {
                _dict[row.CHARACTERS_ID] = row;
            }
        }

        public CharacterClass FindDataByID(int characterID)
        {
            return _dict.TryGetValue(characterID, out var row) ? row : null;
        }
    }

    [Serializable]
    public class CharacterClass
    {
        public int CHARACTERS_ID;
        public string CHARACTERS_NAME_ID;
        public List<int> CHARACTERS_SKINS = new List<int>();
    }
}
