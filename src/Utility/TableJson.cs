using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Utility
{
    /// <summary>
    /// 資料表 JSON 解析
    /// </summary>
    public static class TableJson
    {
        /// <summary>
        /// 解析一張表的列（JSON 陣列）；格式錯誤時記錄並回傳空清單
        /// </summary>
        public static List<T> DeserializeList<T>(string data, string tableName)
        {
            try
            {
                return JsonConvert.DeserializeObject<List<T>>(data) ?? new List<T>();
            }
            catch (JsonException ex)
            {
                Debug.LogError($"[{tableName}] 資料格式錯誤：{ex.Message}");
                return new List<T>();
            }
        }
    }
}
