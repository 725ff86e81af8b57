using Newtonsoft.Json.Linq;

namespace Utility
{
    /// <summary>
    /// 伺服器封包處理器：收到對應 TM 的封包時以其 Data 呼叫 Process。
    /// </summary>
    public interface IPacketHandler
    {
        void Process(JObject data);
    }
}
