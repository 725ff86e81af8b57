using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Utility
{
    /// <summary>
    /// 資料表 JSON：資料為列的陣列，或以表名包住的陣列
    /// </summary>
    public static class TableJson
    {
        public static List<T> DeserializeList<T>(string data, string tableName)
        {
            JToken token = JToken.Parse(data);
            if (token is JObject obj && obj[tableName] != null) token = obj[tableName];
            return token is JArray array ? array.ToObject<List<T>>() : new List<T>();
        }
    }
}
