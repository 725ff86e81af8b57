namespace Utility
{
    /// <summary>
    /// 記錄上傳 API（LogEvent 的接收者）；登入模組接上後發送啟動紀錄。
    /// </summary>
    public class LogAPI : IGameService
    {
    }
}
