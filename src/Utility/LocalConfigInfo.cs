namespace Utility
{
    /// <summary>
    /// 本機設定（存於 persistentDataPath 的 JSON）
    /// </summary>
    public class LocalConfigInfo
    {
        /// <summary>
        /// -1 = 未設定（首啟依系統語系）, 0 = 繁體, 2 = 英文
        /// </summary>
        public int Language = -1;

        /// <summary>
        /// 音效開關（true 不靜音）與音量
        /// </summary>
        public bool LobbyEffect = true;
        public float LobbyEffectVolume = 1f;

        /// <summary>
        /// 音樂開關（true 不靜音）與音量
        /// </summary>
        public bool LobbyMusic = true;
        public float LobbyMusicVolume = 1f;

        /// <summary>
        /// 受擊震動
        /// </summary>
        public bool Vibration = true;

        /// <summary>
        /// 推播通知
        /// </summary>
        public bool Notification = true;
    }
}
