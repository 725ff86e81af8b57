using Newtonsoft.Json.Linq;

namespace Utility
{
    /// <summary>
    /// system|condition 全服警告；最近一次的內容保存在 Last
    /// </summary>
    public class SystemConditionComment : IPacketHandler
    {
        public static JObject Last;

        public void Process(JObject data)
        {
            Last = data;
        }
    }
}
