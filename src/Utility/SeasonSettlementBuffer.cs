namespace Utility
{
    /// <summary>
    /// 賽季結算暫存：結算畫面顯示後才放行賽季結算
    /// </summary>
    public static class SeasonSettlementBuffer
    {
        public static int ResultShownCount { get; private set; }

        public static void OnResultShown()
        {
            ResultShownCount++;
        }
    }
}
