/*
 * Loads sign-in reward rows from JSON into a flat list, keeping only rows with a non-blank
 * SIGN_TYPE. Each SaveData call replaces the list and GetAll exposes it. Each row's Items method
 * turns its three name and amount column pairs into a list of rewards.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 簽到獎勵（Signins）— 每筆 1～3 項物品與獎勵天數；收到資料就覆蓋。
    /// 是否有真資料記錄在 <see cref="IsFromServer"/>。
    /// </summary>
    public class SigninTable : Singleton<SigninTable>
    {
        public const string TableName = "Signins";

        private List<SigninClass> _all = new List<SigninClass>();

        /// <summary>是否已載入至少一筆簽到獎勵資料</summary>
        public bool IsFromServer { get; private set; }

        /// <summary>
        /// 設定原始資料 — 每次載入都會先清空舊資料。
        /// </summary>
        public void SaveData(string data)
        {
            // The list is replaced before parsing, so empty input leaves no rows from a previous
            // load.
            IsFromServer = false;
            _all = new List<SigninClass>();

            if (string.IsNullOrEmpty(data))
            {
                Singleton<TableCheck>.Inst.CheckTableList.Add($"{TableName} _ Missing");
                return;
            }

            var list = TableJson.DeserializeList<SigninParse>(data, TableName);

            foreach (var parse in list)
            {
                var setting = parse?.Setting;
                if (setting != null && !string.IsNullOrEmpty(setting.SIGN_TYPE))
                    _all.Add(setting);
            }

            // The True entry is recorded whenever the input was non-empty, even if every row was
            // dropped; IsFromServer stays false in that case.
            Singleton<TableCheck>.Inst.CheckTableList.Add($"{TableName} _ True");
            IsFromServer = _all.Count > 0; // 判定 = 「有沒有收到真資料」
        }

        /// <summary>
        /// Returns the live list, so changes made by a caller persist until the next SaveData.
        /// </summary>
        public List<SigninClass> GetAll() => _all;
    }

    [Serializable]
    public class SigninParse
    {
        public long ID;
        public SigninClass Setting;
    }

    [Serializable]
    public class SigninClass
    {
        public string SIGN_TYPE;

        /// <summary>獎勵天數</summary>
        [Newtonsoft.Json.JsonConverter(typeof(EmptyAsZeroIntConverter))]
        public int SIGN_DAY;

        public string ITEM_NAME_1;
        [Newtonsoft.Json.JsonConverter(typeof(EmptyAsZeroIntConverter))]
        public int AMOUNT_1;

        public string ITEM_NAME_2;
        [Newtonsoft.Json.JsonConverter(typeof(EmptyAsZeroIntConverter))]
        public int AMOUNT_2;

        public string ITEM_NAME_3;
        [Newtonsoft.Json.JsonConverter(typeof(EmptyAsZeroIntConverter))]
        public int AMOUNT_3;

        /// <summary>依序列出物品名稱 / 數量（略過名稱空白的欄）</summary>
        public List<KeyValuePair<string, long>> Items()
        {
            // Columns are read in the order 1 to 3 and blank names are skipped. Example: names A,
            // blank, C with amounts 2, 5, 1 give [(A, 2), (C, 1)].
            var items = new List<KeyValuePair<string, long>>(3);
            Add(items, ITEM_NAME_1, AMOUNT_1);
            Add(items, ITEM_NAME_2, AMOUNT_2);
            Add(items, ITEM_NAME_3, AMOUNT_3);
            return items;
        }

        private static void Add(List<KeyValuePair<string, long>> items, string name, int amount)
        {
            // Only the name decides whether an entry is added; a zero amount is still added.
            if (!string.IsNullOrEmpty(name))
                items.Add(new KeyValuePair<string, long>(name, amount));
        }
    }
}
