/*
 * OnResultShown has an empty body, so calling it changes nothing.
 */
namespace Utility
{
    /// <summary>
    /// 賽季結算暫存：結算畫面顯示後才放行賽季結算（沒有暫存的賽季結算，顯示時無事可做）
    /// </summary>
    public static class SeasonSettlementBuffer
    {
        public static void OnResultShown()
        {
        }
    }
}
