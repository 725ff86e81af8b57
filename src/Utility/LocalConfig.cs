/*
 * Keeps per-environment local settings as an indented JSON file under persistentDataPath.
 * InitializeSync sets the path and reads the file, using defaults if the file is absent or
 * unreadable. UpdateConfig edits the live object and writes it back. Before InitializeSync runs
 * the path is empty, so Save skips writing and changes stay in memory.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 本機設定：每個環境一個 JSON 檔（persistentDataPath/LocalConfig_{環境}.json）。
    /// </summary>
    public class LocalConfig : Singleton<LocalConfig>
    {
        private LocalConfigInfo _data;
        private string _path;

        /// <summary>
        /// 同步讀取設定檔；沒有檔案或無法解析時用預設值
        /// </summary>
        public void InitializeSync(Environment environment)
        {
            _path = Path.Combine(Application.persistentDataPath, $"LocalConfig_{environment}.json");
            // Cleared first so that a failed read during re-initialization does not keep the
            // previous environment's data.
            _data = null;
            try
            {
                if (File.Exists(_path))
                {
                    // A file containing just null deserializes to null and is replaced by defaults
                    // below.
                    _data = JsonConvert.DeserializeObject<LocalConfigInfo>(File.ReadAllText(_path));
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("[LocalConfig] 讀取失敗，使用預設值：" + e.Message);
            }
            if (_data == null)
            {
                _data = new LocalConfigInfo();
            }
        }

        public LocalConfigInfo GetData()
        {
            if (_data == null)
            {
                _data = new LocalConfigInfo();
            }
            return _data;
        }

        /// <summary>
        /// 修改設定並寫回檔案
        /// </summary>
        public void UpdateConfig(Action<LocalConfigInfo> update)
        {
            // update receives the same object GetData returns, so edits apply to the live
            // settings. A null update still rewrites the file.
            update?.Invoke(GetData());
            Save();
        }

        private void Save()
        {
            if (string.IsNullOrEmpty(_path)) return;
            try
            {
                // Creates the folder if it is missing, so the write has a place to land.
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                File.WriteAllText(_path, JsonConvert.SerializeObject(_data, Formatting.Indented));
            }
            catch (Exception e)
            {
                Debug.LogWarning("[LocalConfig] 寫入失敗：" + e.Message);
            }
        }
    }
}
