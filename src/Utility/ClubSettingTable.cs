using Newtonsoft.Json;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 社團設定表（spec 的 ClubSetting）；未收到前為 ClubSettingClass 的預設值。
    /// </summary>
    public class ClubSettingTable : Singleton<ClubSettingTable>
    {
        public ClubSettingClass Setting { get; private set; } = new ClubSettingClass();

        public void SaveData(string data)
        {
            if (string.IsNullOrEmpty(data)) return;
            Setting = JsonConvert.DeserializeObject<ClubSettingClass>(data) ?? new ClubSettingClass();
        }
    }
}
