using System;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 伺服器時鐘：本機 UTC 加上與伺服器的時差（毫秒）。
    /// </summary>
    public class ServerSchedule : Singleton<ServerSchedule>
    {
        public long OffsetMs;

        public long ServerNow => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + OffsetMs;
    }
}
