/*
 * Stores exchange entries grouped by CHARACTER_ID, each group sorted by EXCHANGE_SORT, plus a flat
 * list sorted by CHARACTER_ID. SaveData builds both from a list of rows and must run before the
 * getters have data; until then GetGrouped and FindDataByID return null and GetAllData returns an
 * empty list.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Utility.Singleton;

namespace Utility
{
    public class GachaExchangeTable : Singleton<GachaExchangeTable>
    {
        private Dictionary<int, List<GachaExchangeClass>> _groupedData;
        private List<GachaExchangeClass> _allData;

        public void SaveData(string data)
        {
            // Empty input records False and returns without touching earlier data, so lists from a
            // previous load stay readable.
            if (string.IsNullOrEmpty(data))
            {
                TableCheck.Inst.CheckTableList.Add("GachaExchange _ False");
                return;
            }
            TableCheck.Inst.CheckTableList.Add("GachaExchange _ True");
            List<GachaExchangeParse> parseData = TableJson.DeserializeList<GachaExchangeParse>(data, "GachaExchange");
            int capacity = parseData.Count;

            _allData = new List<GachaExchangeClass>(capacity);
            _groupedData = new Dictionary<int, List<GachaExchangeClass>>();

            for (int i = 0; i < capacity; i++)
            {
                var detail = parseData[i]?.Setting;
                // Rows without a Setting are skipped; each kept row sits in both the flat list and
                // its character's group.
                if (detail == null) continue;

                _allData.Add(detail);

                if (!_groupedData.TryGetValue(detail.CHARACTER_ID, out var list))
                {
                    list = new List<GachaExchangeClass>();
                    _groupedData[detail.CHARACTER_ID] = list;
                }
                list.Add(detail);
            }

            foreach (var kvp in _groupedData)
            {
                // List.Sort is not stable, so entries sharing an EXCHANGE_SORT value may come out
                // in any order.
                kvp.Value.Sort((a, b) => a.EXCHANGE_SORT.CompareTo(b.EXCHANGE_SORT));
            }

            // Only CHARACTER_ID is compared, so within one character the flat list is not
            // guaranteed to follow EXCHANGE_SORT.
            _allData.Sort((a, b) => a.CHARACTER_ID.CompareTo(b.CHARACTER_ID));
        }

        public List<GachaExchangeClass> GetAllData() => _allData ?? new List<GachaExchangeClass>();

        public List<int> GetAllKey()
        {
            if (_groupedData == null)
                return new List<int>();

            // A new list of the keys, in dictionary order rather than sorted.
            return new List<int>(_groupedData.Keys);
        }

        /// <summary>
        /// Hands out the stored dictionary itself, so changes made by a caller show up in later
        /// lookups.
        /// </summary>
        public Dictionary<int, List<GachaExchangeClass>> GetGrouped() => _groupedData;

        public List<GachaExchangeClass> FindDataByID(int id)
        {
            if (_groupedData != null && _groupedData.TryGetValue(id, out var list))
                return list;

            return null;
        }
    }

    [Serializable]
    public class GachaExchangeMainButton
    {
        public int ID = 0;
        public GachaExchangeClass Setting = null;
    }

    [Serializable]
    public class GachaExchangeParse
    {
        public string ID = null;
        public GachaExchangeClass Setting = null;
    }

    [Serializable]
    public class GachaExchangeClass
    {
        public int CHARACTER_ID = 0;
        public int EXCHANGE_COUNT = 0;
        public int EXCHANGE_ID = 0;
        public int EXCHANGE_PRICE = 0;
        public int EXCHANGE_SORT = 0;
        public string EXCHANGE_UNIT = null;
        public string ITEM_NAME = null;
        public int PRIZE_ID = 0;
        public int GetCount = 0;
        public bool IsUpperLimit = false;
        public long ResetTime = 0;
        public string CATEGORY = null;
    }
}
