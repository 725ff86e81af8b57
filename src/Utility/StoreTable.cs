/*
 * Holds store rows parsed from JSON and answers lookups on them. SaveData replaces every row, and
 * the JSON text "null" leaves the list empty. The skin queries filter by interface, target ID,
 * ON_SALE == 1 and the sale window, and FindSkinOnSale takes the first match in row order.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 商城表（STORE）：依介面（INTERFACE）與商品目標找時裝的上架列
    /// </summary>
    public class StoreTable : Singleton<StoreTable>
    {
        private readonly List<StoreClass> _rows = new List<StoreClass>();

        public void SaveData(string json)
        {
            _rows.Clear();
            _rows.AddRange(JsonConvert.DeserializeObject<List<StoreClass>>(json) ?? new List<StoreClass>());
        }

        /// <summary>介面相符、目標為該時裝、上架中且在販售期間內的列</summary>
        public List<StoreClass> FindSkinRowsOnSale(int skinId, long nowMs, string storeInterface)
        {
            return _rows.FindAll(x => x.INTERFACE == storeInterface && x.TARGET_ID == skinId && x.ON_SALE == 1 && x.IsInSalePeriod(nowMs));
        }

        public StoreClass FindSkinOnSale(int skinId, long nowMs, string storeInterface)
        {
            var rows = FindSkinRowsOnSale(skinId, nowMs, storeInterface);
            return rows.Count > 0 ? rows[0] : null;
        }

        public StoreClass FindDataByID(int storeId)
        {
            // Returns the first row with that ID, or null when there is none.
            return _rows.Find(x => x.STORE_ID == storeId);
        }
    }

    [Serializable]
    public class StoreClass
    {
        public int STORE_ID;
        public string INTERFACE;
        public string ITEM_TYPE;
        public StoreItemTarget ITEM_TARGET;
        public int TARGET_ID;
        public string PRICE_UNIT;
        public int ITEM_PRICE;
        public int ON_SALE;
        /// <summary>販售期間（毫秒，0 表示不限）</summary>
        public long START_TIME;
        public long END_TIME;

        public bool IsInSalePeriod(long nowMs)
        {
            // START_TIME is inclusive and END_TIME exclusive. With START 1000 and END 2000, now =
            // 1000 and now = 1999 are on sale but now = 2000 is not. An END_TIME of 0 or below
            // means no end.
            return (START_TIME <= 0 || nowMs >= START_TIME) && (END_TIME <= 0 || nowMs < END_TIME);
        }
    }

    public enum StoreItemTarget
    {
        None,
        Skin_Big,
        Skin_Small,
    }
}
