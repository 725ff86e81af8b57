/*
 * Keeps skin rows keyed by the decimal string of SKIN_ID. SaveData parses a JSON array and
 * replaces the table. FindDataByID looks up a row by that string and returns null for unknown or
 * null IDs.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 時裝表（Skin）
    /// </summary>
    public class SkinTable : Singleton<SkinTable>
    {
        private readonly Dictionary<string, SkinClass> _dict = new Dictionary<string, SkinClass>();

        public void SaveData(string json)
        {
            _dict.Clear();
            // A JSON null falls back to an empty list and leaves the table empty; when IDs repeat,
            // the last row wins.
            foreach (var row in JsonConvert.DeserializeObject<List<SkinClass>>(json) ?? new List<SkinClass>())
            {
                _dict[row.SKIN_ID.ToString()] = row;
            }
        }

        public SkinClass FindDataByID(string skinID)
        {
            return skinID != null && _dict.TryGetValue(skinID, out var row) ? row : null;
        }
    }

    [Serializable]
    public class SkinClass
    {
        public int SKIN_ID;
        public string SKIN_LANGUAGE_ID;
        public int SOURCE_TIP_ID;
        public string NAVIGATION_INTERFACE;
    }
}
