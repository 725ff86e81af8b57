/*
 * Returns server time in Unix milliseconds as local UTC now plus OffsetMs. For example, local 1000
 * with an offset of 250 gives 1250; an offset of 0 gives local time.
 */
using System;
using Utility;

namespace Public.Tools
{
    /// <summary>
    /// 伺服器時間戳（毫秒）。以本機 UTC 時間加上與伺服器的時差。
    /// </summary>
    public class ServerTimeStamp : IGameService
    {
        /// <summary>伺服器時間 - 本機時間（毫秒）</summary>
        public long OffsetMs;

        public long GetTimeStamp()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + OffsetMs;
        }
    }
}
