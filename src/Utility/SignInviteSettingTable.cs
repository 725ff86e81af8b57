/*
 * Holds the makeup sign-in settings as one object that starts with built-in defaults and is filled
 * in place from JSON. SaveData parses the text and looks for the settings block either under the
 * table-name key or inside a Setting object. It accepts a single object or takes the first
 * matching row of an array. MakeupPrice then reads prices from that same instance by zero-based
 * index.
 */
using System;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 補簽設定（SignInviteSetting）— 有預設值一份、收到資料就覆蓋。
    /// </summary>
    public class SignInviteSettingTable : Singleton<SignInviteSettingTable>
    {
        public const string TableName = "SignInviteSetting";

        /// <summary>
        /// The same instance is reused across loads, so a later missing block leaves whatever the
        /// last successful load wrote, not necessarily the defaults.
        /// </summary>
        private readonly SignInviteSettingClass _setting = new SignInviteSettingClass(); // 收不到資料就保留這份預設值

        public SignInviteSettingClass Setting => _setting;

        /// <summary>是否已成功載入補簽設定資料</summary>
        public bool IsFromServer { get; private set; }

        /// <summary>
        /// 在資料裡找出補簽設定物件（物件或陣列中的一列，放在 key = SignInviteSetting 下，或包在 Setting 裡）並套用。
        /// 解析失敗就沿用目前的設定。
        /// </summary>
        public void SaveData(string data)
        {
            // Reset first so that a missing block or a failed populate leaves the flag false, even
            // after an earlier success.
            IsFromServer = false;

            var settingObject = FindSettingObject(data);
            if (settingObject == null)
            {
                Singleton<TableCheck>.Inst.CheckTableList.Add($"{TableName} _ Missing");
                Debug.LogWarning($"[{TableName}] KeySetting 內沒有 {TableName} 區塊，改用 client 預設值");
                return;
            }

            if (!TableJson.PopulateObject(settingObject.ToString(), _setting, TableName))
                return; // 解析失敗：保留目前的設定，不算有資料

            Singleton<TableCheck>.Inst.CheckTableList.Add($"{TableName} _ True");
            IsFromServer = true;
        }

        /// <summary>第 nth 天的付費補簽價（0 起算）。回傳 -1 = 超出價格表範圍。</summary>
        public int MakeupPrice(int nth)
        {
            var prices = _setting.SIGN_MAKEUP_PRICE;
            // With the default prices, nth 0 gives 30, nth 4 gives 150, and nth 5 or -1 gives -1.
            return prices == null || nth < 0 || nth >= prices.Length ? -1 : (int)prices[nth];
        }

        /// <summary>在資料裡找出補簽設定的 JSON 物件（找不到 = null）</summary>
        private static JObject FindSettingObject(string data)
        {
            if (string.IsNullOrEmpty(data))
                return null;

            JToken root;
            try
            {
                root = JToken.Parse(data);
            }
            catch (Exception e)
            {
                Debug.LogError($"[{TableName}] JSON 格式錯誤：{e.Message}");
                return null;
            }

            if (root is JObject whole)
                return Unwrap(whole);

            // Rows are checked in order and the first one holding the block wins; later rows are
            // ignored.
            if (root is JArray arr)
                foreach (var token in arr)
                    if (token is JObject row && Unwrap(row) is { } found)
                        return found;

            return null;
        }

        /// <summary>取出一列裡的補簽設定：直接在 key = SignInviteSetting 下，或在 Setting 物件的 SignInviteSetting 下</summary>
        private static JObject Unwrap(JObject row)
        {
            // The direct key is checked before the Setting wrapper, so a row with both uses the
            // direct one.
            if (row[TableName] is JObject byKey)
                return byKey;

            if (row["Setting"] is JObject wrapped && wrapped[TableName] is JObject inner)
                return inner;

            return null;
        }
    }

    [Serializable]
    public class SignInviteSettingClass
    {
        public bool SIGN_ENABLE;

        /// <summary>各天的付費補簽價，依序對應第 1～5 天</summary>
        public long[] SIGN_MAKEUP_PRICE = { 30, 60, 90, 120, 150 };

        /// <summary>免費補簽次數</summary>
        public long SIGN_MAKEUP_FREE_PASS = 3;
    }
}
