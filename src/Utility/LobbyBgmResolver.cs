using System;

namespace Utility
{
    /// <summary>
    /// 決定大廳 BGM 的 Addressables 位址（季曲／節慶曲）；null 表示播預設 Lobby。
    /// </summary>
    public static class LobbyBgmResolver
    {
        /// <summary>
        /// 大廳曲來源變更（季資料同步、QA 假資料）
        /// </summary>
        public static event Action Changed;

        /// <summary>
        /// 場次編號；換場次時 CanvasSound 清掉失敗過的曲目
        /// </summary>
        public static int Session { get; private set; }

        public static string Resolve()
        {
            return Resolve(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
        }

        /// <summary>
        /// 季表尚未載入時沒有季曲，回傳 null
        /// </summary>
        public static string Resolve(long nowMs)
        {
            return null;
        }

        public static void NotifyChanged()
        {
            Changed?.Invoke();
        }
    }
}
