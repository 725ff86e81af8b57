/*
 * Packet handler that stores the latest character|defaultVersion payload in the static Last,
 * replacing the earlier one.
 */
using Newtonsoft.Json.Linq;

namespace Utility
{
    /// <summary>
    /// character|defaultVersion 默认角色；最近一次的內容保存在 Last
    /// </summary>
    public class CharacterDefaultVersionComment : IPacketHandler
    {
        public static JObject Last;

        public void Process(JObject data)
        {
            Last = data;
        }
    }
}
