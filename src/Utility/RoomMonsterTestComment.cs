/*
 * Saves each processed packet into the static Last, so only the most recent reply is kept.
 */
using Newtonsoft.Json.Linq;

namespace Utility
{
    /// <summary>
    /// room|monsterTest 测试用放单场对战；最近一次的內容保存在 Last
    /// </summary>
    public class RoomMonsterTestComment : IPacketHandler
    {
        public static JObject Last;

        public void Process(JObject data)
        {
            Last = data;
        }
    }
}
