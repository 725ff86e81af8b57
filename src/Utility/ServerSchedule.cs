/*
 * ServerNow asks the global service locator for a ServerTimeStamp service and returns its
 * timestamp. When none is found, it falls back to the device's UTC clock in Unix milliseconds.
 */
using Public.Tools;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 伺服器時程
    /// </summary>
    public class ServerSchedule : Singleton<ServerSchedule>
    {
        /// <summary>伺服器目前時間（毫秒）</summary>
        public long ServerNow
        {
            get
            {
                return GeneralServiceLocator.Inst.TryGetService<ServerTimeStamp>(out var stamp)
                    ? stamp.GetTimeStamp()
                    : System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            }
        }
    }
}
