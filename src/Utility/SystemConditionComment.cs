/*
 * Stores the deserialized system conditions on CacheData, replacing the earlier value, before
 * raising the lobby notification, so listeners read the new data.
 */
using Newtonsoft.Json.Linq;

namespace Utility
{
    /// <summary>
    /// system|condition 系統條件（新手營是否開放）：存入 CacheData.SystemConditionInfo_Before，通知大廳
    /// </summary>
    public class SystemConditionComment : IPacketHandler
    {
        public void Process(JObject data)
        {
            CacheData.Inst.SystemConditionInfo_Before = data.ToObject<SystemConditionInfo>();
            LobbyEvent.Trigger(LobbyEventType.SystemCondition);
        }
    }
}
