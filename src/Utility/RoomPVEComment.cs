using Newtonsoft.Json.Linq;

namespace Utility
{
    /// <summary>
    /// room|pVE 闯关放单场对战；最近一次的內容保存在 Last
    /// </summary>
    public class RoomPVEComment : IPacketHandler
    {
        public static JObject Last;

        public void Process(JObject data)
        {
            Last = data;
        }
    }
}
