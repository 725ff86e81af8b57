using Utility;

namespace Game.AOT
{
    /// <summary>
    /// 系統時間管理（伺服器時間見 Public.Tools.ServerTimeStamp）
    /// </summary>
    public class SystemTimeManager : IGameService
    {
    }
}
