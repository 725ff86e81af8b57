using System;
using Utility.Singleton;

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
            return Resolve(SeasonTime.NowMs());
        }

        /// <summary>
        /// 檔期內帶大廳 BGM 的節慶優先，其次本季的 LOBBY_BGM；不在季內或欄位空白回傳 null
        /// </summary>
        public static string Resolve(long nowMs)
        {
            SeasonClass season = Singleton<SeasonTable>.Inst.GetCurrent(nowMs);
            if (season == null)
            {
                return null;
            }
            SeasonEventClass festival = Singleton<SeasonEventTable>.Inst.GetLobbyBgmFestival(season.SEASON_ID, nowMs);
            if (festival != null)
            {
                return festival.LOBBY_BGM;
            }
            return string.IsNullOrWhiteSpace(season.LOBBY_BGM) ? null : season.LOBBY_BGM;
        }

        public static void NotifyChanged()
        {
            Changed?.Invoke();
        }
    }
}
