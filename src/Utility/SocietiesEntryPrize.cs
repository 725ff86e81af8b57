/*
 * A static flag marking whether the automatic entry prize flow is running.
 */
namespace Utility
{
    /// <summary>
    /// 進入社團時的自動領獎流程；執行中時由它自己拉領獎紀錄。
    /// </summary>
    public static class SocietiesEntryPrize
    {
        public static bool IsRunning { get; set; }
    }
}
