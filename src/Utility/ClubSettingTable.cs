/*
 * Reads the ClubSetting block out of a KeySetting JSON document into a fresh ClubSettingClass and
 * records which field names the server sent. It logs each outcome to TableCheck's CheckTableList
 * as Missing or True.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// KeySetting.ClubSetting：社團參數。沒下發的欄位沿用 ClubSettingClass 的 client 預設值。
    /// </summary>
    public class ClubSettingTable : Singleton<ClubSettingTable>
    {
        public const string TableName = "ClubSetting";

        public ClubSettingClass Setting = new ClubSettingClass();

        private readonly HashSet<string> _provided = new HashSet<string>();

        /// <summary>伺服器是否有下發這個欄位</summary>
        public bool IsServerProvided(string fieldName)
        {
            return _provided.Contains(fieldName);
        }

        /// <summary>data 為 KeySetting（含 ClubSetting 區塊）</summary>
        public void SaveData(string data)
        {
            JObject block = null;
            try
            {
                // An empty or null string, or a document without a ClubSetting object, leaves
                // block null, and a JSON parse error is logged and also leaves it null.
                block = string.IsNullOrEmpty(data) ? null : JToken.Parse(data)[TableName] as JObject;
            }
            catch (Newtonsoft.Json.JsonException e)
            {
                UnityEngine.Debug.LogError($"[{TableName}] 解析失敗：{e.Message}");
            }
            if (block == null)
            {
                // When the block is missing, the previous Setting and the provided-field set stay
                // unchanged.
                Singleton<TableCheck>.Inst.CheckTableList.Add(TableName + " _ Missing");
                return;
            }
            var setting = new ClubSettingClass();
            // Populating a new instance means that a failed populate keeps the old Setting in
            // place.
            if (!TableJson.PopulateObject(block.ToString(), setting, TableName))
                return;
            Setting = setting;
            // The provided set is rebuilt only after a successful populate, from the block's own
            // property names.
            _provided.Clear();
            foreach (var property in block.Properties())
                _provided.Add(property.Name);
            Singleton<TableCheck>.Inst.CheckTableList.Add(TableName + " _ True");
        }
    }
}
