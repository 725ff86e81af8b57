/*
 * Provides one cancellation token per battle. End cancels the current source and swaps in a fresh
 * one, so tokens read after End belong to the next battle.
 */
using System.Threading;

namespace Utility
{
    /// <summary>
    /// 一場對戰的取消範圍：離開對戰時 End 取消所有以 Token 等待的流程
    /// </summary>
    public static class BattleScope
    {
        private static CancellationTokenSource _cts = new CancellationTokenSource();

        public static CancellationToken Token => _cts.Token;

        public static void End()
        {
            _cts.Cancel();
            _cts = new CancellationTokenSource();
        }
    }
}
