/*
 * Stores item counts in one dictionary keyed by prize type and target id joined with "|".
 */
using System.Collections.Generic;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 帳號持有的道具數量（PrizeType + TargetID），由伺服器回覆更新
    /// </summary>
    public class ItemTool : Singleton<ItemTool>
    {
        private readonly Dictionary<string, long> _items = new Dictionary<string, long>();

        public long GetItem(string prizeType, string targetId)
        {
            // Example: ("Emoji", "12") reads the key "Emoji|12". A missing key returns 0, and a
            // null part concatenates as an empty string.
            return _items.TryGetValue(prizeType + "|" + targetId, out var value) ? value : 0;
        }

        public void SetItem(string prizeType, string targetId, long amount)
        {
            // Overwrites the stored amount; it does not add to it.
            _items[prizeType + "|" + targetId] = amount;
        }
    }
}
