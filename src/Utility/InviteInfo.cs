using System;

namespace Utility
{
    /// <summary>邀請活動資訊</summary>
    [Serializable]
    public class InviteInfo
    {
        public bool Enable;
    }

    /// <summary>系統條件</summary>
    [Serializable]
    public class SystemConditionInfo
    {
        public bool NewbieTraining;
    }
}
