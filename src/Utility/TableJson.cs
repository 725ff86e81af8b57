/*
 * Parses table JSON with shared serializer settings, logging errors instead of throwing them.
 * DeserializeList unwraps a named [name, rows] pair and returns the rows, or an empty list on
 * failure. PopulateObject writes fields onto an existing object and reports success as a bool.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Utility
{
    /// <summary>
    /// 表格 JSON 解析：列為 [{"ID":…,"Setting":{…}}]，也接受 ["表名",[列…]]。
    /// </summary>
    public static class TableJson
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            // 伺服器送來的陣列整個取代預設值
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        /// <summary>解析失敗回空列表（不回 null）</summary>
        public static List<T> DeserializeList<T>(string data, string tableName)
        {
            try
            {
                JToken token = JToken.Parse(data);
                // Unwraps only an exact two-element array of a string and an array. For example,
                // ["Skills",[{...}]] yields the inner rows, while a plain row array is used as it
                // is.
                if (token is JArray named && named.Count == 2 && named[0].Type == JTokenType.String && named[1] is JArray rows)
                    token = rows;
                // A JSON null converts to a null list, which is replaced here by an empty one.
                return token.ToObject<List<T>>(JsonSerializer.Create(Settings)) ?? new List<T>();
            }
            catch (Exception e)
            {
                Debug.LogError($"[TableJson] {tableName} 解析失敗：{e.Message}");
                return new List<T>();
            }
        }

        /// <summary>把 JSON 的欄位寫到既有物件上；沒給的欄位保留預設值</summary>
        public static bool PopulateObject(string json, object target, string tableName)
        {
            try
            {
                JsonConvert.PopulateObject(json, target, Settings);
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError($"[TableJson] {tableName} 解析失敗：{e.Message}");
                return false;
            }
        }
    }
}
