/*
 * Holds the fight tuning values, starting from built-in defaults in FightingSettingClass and
 * overwriting them with the FightingSetting block of KeySetting when SaveData finds one. SaveData
 * parses the text, FindSettingObject and Unwrap locate the block among several accepted layouts,
 * the block is populated into the single shared instance, and Verify logs values that look
 * inconsistent. The getters read that instance and return null or 0 for an index out of range
 * instead of throwing.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using Utility.Singleton;

namespace Utility
{
    /// <summary>KeySetting.FightingSetting：整包戰鬥參數表，
    /// 例：{ SETTING_RANK_DROP_RATE: [[100,0,0,0],[50,50,0,0],[34,33,33,0],[26,27,27,20]],
    ///   SETTING_LINE_CONFIG: [50, 100, 155, …], WATTING_DROP_DURATION: { DROP_TIME: [1000, 300], … } }
    /// 沒有下發時沿用 client 預設值。</summary>
    public class FightingSettingTable : Singleton<FightingSettingTable>
    {
        public const string TableName = "FightingSetting";

        /// <summary>
        /// The instance is populated in place and never replaced, so references taken through
        /// Setting stay pointing at the current values.
        /// </summary>
        private readonly FightingSettingClass _setting = new FightingSettingClass();

        public FightingSettingClass Setting
        {
            get { return _setting; }
        }

        /// <summary>FightingSetting 是否真的套用到這個物件——False 時欄位留的是 client
        /// 預設值。</summary>
        public bool IsFromServer { get; private set; }

        /// <summary>找出 FightingSetting 區塊並套用到 Setting。</summary>
        public void SaveData(string data)
        {
            // Reset first; each early return below leaves it false while Setting keeps whatever
            // values it already held.
            IsFromServer = false;

            if (string.IsNullOrEmpty(data))
            {
                TableCheck.Inst.CheckTableList.Add(TableName + " _ Missing");
                UnityEngine.Debug.LogWarning($"[{TableName}] spec 未提供 KeySetting，整包戰鬥參數改用 client 預設值（後端待補）");
                return;
            }

            JObject settingObject = FindSettingObject(data);
            if (settingObject == null)
            {
                TableCheck.Inst.CheckTableList.Add(TableName + " _ Missing");
                UnityEngine.Debug.LogWarning($"[{TableName}] KeySetting 內沒有 {TableName} 區塊，整包戰鬥參數改用 client 預設值（後端待補）");
                return;
            }

            // A failed populate adds no TableCheck entry and leaves IsFromServer false.
            if (!TableJson.PopulateObject(settingObject.ToString(), _setting, TableName))
            {
                return;
            }
            TableCheck.Inst.CheckTableList.Add(TableName + " _ True");
            IsFromServer = true;
            Verify();
        }

        /// <summary>SETTING_RANK_DROP_RATE[rank-1]；rank 超出範圍回 null。</summary>
        public int[] GetRankDropRate(int rank)
        {
            // rank is 1-based: with the defaults, rank 1 gives {100,0,0,0} and rank 4 gives
            // {26,27,27,20}, while rank 0 or 5 gives null; the stored array itself is returned.
            int[][] rates = _setting.SETTING_RANK_DROP_RATE;
            if (rates == null)
            {
                return null;
            }
            int index = rank - 1;
            if (index < 0 || index >= rates.Length)
            {
                return null;
            }
            return rates[index];
        }

        /// <summary>SETTING_LINE_CONFIG[index]，index 越界回 0。</summary>
        public int GetLineValue(int index)
        {
            // index is 0-based: with the defaults GetLineValue(2) returns 155 and GetLineValue(16)
            // returns 0.
            return GetAt(_setting.SETTING_LINE_CONFIG, index);
        }

        /// <summary>SETTING_LINE_ENERGY_CONFIG[index]。</summary>
        public int GetLineEnergy(int index)
        {
            return GetAt(_setting.SETTING_LINE_ENERGY_CONFIG, index);
        }

        /// <summary>SETTING_ANTI_BREAK_CONFIG[index]。</summary>
        public int GetAntiBreakValue(int index)
        {
            // Entries 0 and 1 hold 0 by default, so a result of 0 does not tell a stored 0 from an
            // index out of range.
            return GetAt(_setting.SETTING_ANTI_BREAK_CONFIG, index);
        }

        /// <summary>SETTING_INTERRUPTION_CONFIG[index]。</summary>
        public int GetInterruptionValue(int index)
        {
            return GetAt(_setting.SETTING_INTERRUPTION_CONFIG, index);
        }

        /// <summary>KeySetting.FightingSetting 區塊。data 可以是整包物件，
        /// 也可以是 [{ ID, ... }] 清單；兩個形狀都認。</summary>
        private JObject FindSettingObject(string data)
        {
            JToken root;
            try
            {
                // Malformed text is logged with at most its first 120 characters and then treated
                // like a missing block.
                root = JToken.Parse(data);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError($"[{TableName}] JSON 格式錯誤：{e.Message}／原始資料開頭：{Head(data)}");
                return null;
            }

            if (root is JObject whole)
            {
                return Unwrap(whole);
            }

            // In a list, the first row accepted by any Unwrap layout wins and later rows are not
            // examined.
            if (root is JArray rows)
            {
                foreach (JToken row in rows)
                {
                    if (row is JObject rowObject)
                    {
                        JObject setting = Unwrap(rowObject);
                        if (setting != null)
                        {
                            return setting;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>一列（或整包）的三種容納方式；認不得就回 null。</summary>
        private static JObject Unwrap(JObject row)
        {
            // Layouts are tried in order: { FightingSetting: {...} }, then { Setting: {
            // FightingSetting: {...} } }, then the block itself, recognized only by having a
            // SETTING_LINE_CONFIG key.
            if (row[TableName] is JObject keyed)
            {
                return keyed;
            }
            if (row["Setting"] is JObject nested && nested[TableName] is JObject nestedKeyed)
            {
                return nestedKeyed;
            }
            if (row["SETTING_LINE_CONFIG"] != null)
            {
                return row;
            }
            return null;
        }

        private static int GetAt(int[] array, int index)
        {
            // Covers a null array, e.g. when the JSON sets the field to null, as well as indexes
            // outside the array.
            if (array == null || index < 0 || index >= array.Length)
            {
                return 0;
            }
            return array[index];
        }

        /// <summary>檢查下發的參數是否合理，不合理時記錄錯誤。</summary>
        private void Verify()
        {
            // Verify only logs; nothing is reverted, so values it complains about are still used.
            VerifyAscending("SETTING_LINE_CONFIG", _setting.SETTING_LINE_CONFIG);
            VerifyAscending("SETTING_LINE_ENERGY_CONFIG", _setting.SETTING_LINE_ENERGY_CONFIG);

            int lineCount = _setting.SETTING_LINE_CONFIG?.Length ?? 0;
            int energyCount = _setting.SETTING_LINE_ENERGY_CONFIG?.Length ?? 0;
            // Each line value needs a matching energy value; the defaults hold 16 of each.
            if (lineCount != energyCount)
            {
                UnityEngine.Debug.LogError($"[{TableName}] SETTING_LINE_CONFIG({lineCount}) 與 SETTING_LINE_ENERGY_CONFIG({energyCount}) 長度不符，線位與能量對不上");
            }

            if (_setting.MAX_VISIBLE_EFFECTS <= 0)
            {
                UnityEngine.Debug.LogError($"[{TableName}] MAX_VISIBLE_EFFECTS = {_setting.MAX_VISIBLE_EFFECTS}，特效上限為 0 會整場看不到特效");
            }

            // Each non-null row must add up to exactly 100, as the defaults do, e.g. 34 + 33 + 33
            // + 0 and 26 + 27 + 27 + 20.
            int[][] rates = _setting.SETTING_RANK_DROP_RATE;
            if (rates == null || rates.Length == 0)
            {
                UnityEngine.Debug.LogError($"[{TableName}] SETTING_RANK_DROP_RATE 為空，抽卡 rank 分佈取不到值");
            }
            else
            {
                for (int i = 0; i < rates.Length; i++)
                {
                    if (rates[i] != null)
                    {
                        int sum = 0;
                        foreach (int value in rates[i])
                        {
                            sum += value;
                        }
                        if (sum != 100)
                        {
                            UnityEngine.Debug.LogError($"[{TableName}] SETTING_RANK_DROP_RATE 第 {i + 1} 列機率合計 {sum}，應為 100");
                        }
                    }
                }
            }

            WattingDropDurationClass duration = _setting.WATTING_DROP_DURATION;
            if (duration == null)
            {
                UnityEngine.Debug.LogError($"[{TableName}] WATTING_DROP_DURATION 為 null，掉落演出時間取不到值");
                // Returning here skips the length checks below, which read fields of this object.
                return;
            }
            // Both arrays must hold exactly two values, like the defaults {1000, 300} and {300,
            // 200}.
            VerifyLength("WATTING_DROP_DURATION.DROP_TIME", duration.DROP_TIME, 2);
            VerifyLength("WATTING_DROP_DURATION.SELECT_DONE_DROP_TIME", duration.SELECT_DONE_DROP_TIME, 2);
        }

        private static void VerifyAscending(string key, int[] array)
        {
            if (array == null || array.Length == 0)
            {
                UnityEngine.Debug.LogError($"[{TableName}] {key} 為空，對應戰鬥門檻取不到值");
                return;
            }
            for (int i = 1; i < array.Length; i++)
            {
                // Equal neighbours pass; only a drop is logged, and only the first one, e.g. {50,
                // 100, 90, 80} reports 90 at position 3.
                if (array[i] < array[i - 1])
                {
                    UnityEngine.Debug.LogError($"[{TableName}] {key} 未遞增：第 {i + 1} 格 {array[i]} 小於前一格 {array[i - 1]}");
                    return;
                }
            }
        }

        private static void VerifyLength(string key, int[] array, int expect)
        {
            int length = array != null ? array.Length : 0;
            if (length != expect)
            {
                UnityEngine.Debug.LogError($"[{TableName}] {key} 長度 {length}，應為 {expect}");
            }
        }

        private static string Head(string data)
        {
            // Shortens raw text so a log line shows at most 120 characters of it.
            return data.Length > 120 ? data.Substring(0, 120) : data;
        }
    }

    /// <summary>
    /// Field names match the JSON keys of the FightingSetting block, and each initializer is the
    /// value kept when the server sends none.
    /// </summary>
    [Serializable]
    public class FightingSettingClass
    {
        public int[][] SETTING_RANK_DROP_RATE = new int[][]
        {
            new int[] { 100, 0, 0, 0 },
            new int[] { 50, 50, 0, 0 },
            new int[] { 34, 33, 33, 0 },
            new int[] { 26, 27, 27, 20 }
        };

        public int[] SETTING_LINE_CONFIG = new int[]
        {
            50, 100, 155, 215, 280, 350, 425, 505,
            590, 680, 765, 845, 920, 990, 1055, 1115
        };

        public int[] SETTING_LINE_ENERGY_CONFIG = new int[]
        {
            50, 100, 150, 200, 250, 300, 350, 400,
            450, 500, 550, 600, 650, 700, 750, 800
        };

        public int[] SETTING_ANTI_BREAK_CONFIG = new int[]
        {
            0, 0, 30, 60, 100, 130, 160, 200,
            230, 260, 300, 330, 360, 400, 450, 500
        };

        public int[] SETTING_INTERRUPTION_CONFIG = new int[]
        {
            0, 0, 30, 60, 100, 130, 160, 200,
            230, 260, 300, 330, 360, 400, 450, 500
        };

        public int MAX_VISIBLE_EFFECTS = 6;

        public WattingDropDurationClass WATTING_DROP_DURATION = new WattingDropDurationClass();
    }

    [Serializable]
    public class WattingDropDurationClass
    {
        public int[] DROP_TIME = new int[] { 1000, 300 };

        public int[] SELECT_DONE_DROP_TIME = new int[] { 300, 200 };

        public int TIP_TIME = 500;

        public int POP_UP = 500;

        public int DIE_TIP_TIME = 1000;

        public int BLACK_HOLE_ANIMATION_TIME = 250;
    }
}
