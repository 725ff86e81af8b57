using System;

namespace Utility
{
    /// <summary>
    /// 我的社團資料（伺服器回覆）。
    /// </summary>
    [Serializable]
    public class SocietiesMyInfo
    {
        /// <summary>加入社團的時間（ms）</summary>
        public long JoinTime;
    }
}
