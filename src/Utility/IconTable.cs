/*
 * Indexes icon rows by AVATAR_ID and keeps them in received order; SaveData fills both, and
 * lookups return null until it has run with data.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Utility.Singleton;

namespace Utility
{
    public class IconTable : Singleton<IconTable>
    {
        private Dictionary<int, IconClass> _iconDict;
        private List<IconClass> _allIcons;

        public void SaveData(string data)
        {
            // Empty input leaves any earlier data in place.
            if (string.IsNullOrEmpty(data))
            {
                TableCheck.Inst.CheckTableList.Add("Icon _ False");
                return;
            }
            TableCheck.Inst.CheckTableList.Add("Icon _ True");
            List<IconParse> parseData = TableJson.DeserializeList<IconParse>(data, "Icon");

            int capacity = parseData.Count;
            _allIcons = new List<IconClass>(capacity);
            _iconDict = new Dictionary<int, IconClass>(capacity);

            for (int i = 0; i < capacity; i++)
            {
                var detail = parseData[i]?.Setting;
                // A repeated AVATAR_ID replaces the earlier entry in the dictionary, but both
                // entries stay in the list.
                if (detail == null) continue;

                _allIcons.Add(detail);
                _iconDict[detail.AVATAR_ID] = detail;
            }
        }

        public List<IconClass> GetAllIcon() => _allIcons ?? new List<IconClass>();

        public IconClass FindDataByID(int id)
        {
            if (_iconDict != null && _iconDict.TryGetValue(id, out var iconClass))
                return iconClass;

            return null;
        }
    }

    [Serializable]
    public class IconParse
    {
        public IconClass Setting = null;
    }

    [Serializable]
    public class IconClass
    {
        public int AVATAR_ID = 0;
    }
}
