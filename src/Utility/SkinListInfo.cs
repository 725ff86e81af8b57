using System;

namespace Utility
{
    /// <summary>玩家擁有的外觀列表</summary>
    [Serializable]
    public class SkinListInfo
    {
    }
}
