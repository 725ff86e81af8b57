/*
 * Keeps scene rows keyed by SCENE_ID. SaveData replaces the whole table, and a later row with a
 * repeated ID overwrites the earlier one. Lookups return null for unknown IDs, and GetRules
 * returns a new empty list instead of null.
 */
using System;
using System.Collections.Generic;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 對戰場景表：場景的背景與規則（RULES 為規則文字的在地化鍵）
    /// </summary>
    public class SceneTable : Singleton<SceneTable>
    {
        private readonly Dictionary<int, SceneClass> _dictByID = new Dictionary<int, SceneClass>();

        public void SaveData(List<SceneClass> rows)
        {
            _dictByID.Clear();
            foreach (var row in rows) _dictByID[row.SCENE_ID] = row;
        }

        public SceneClass FindDataByID(int sceneID) => _dictByID.TryGetValue(sceneID, out var row) ? row : null;

        public IEnumerable<SceneClass> GetAllScenes() => _dictByID.Values;

        public List<string> GetRules(int sceneID)
        {
            // A found row's own RULES list is returned, so a caller that edits it changes the
            // stored row.
            return _dictByID.TryGetValue(sceneID, out var row) && row.RULES != null ? row.RULES : new List<string>();
        }
    }

    [Serializable]
    public class SceneClass
    {
        public int SCENE_ID;
        public string BACKGROUND_ID = "";
        public List<string> RULES = new List<string>();
    }
}
