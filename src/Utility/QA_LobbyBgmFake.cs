/*
 * Fakes the lobby BGM by overwriting LOBBY_BGM in memory on the current season and on every
 * festival row of that season. Next restores the saved values, moves to the next of five modes,
 * applies it and notifies LobbyBgmResolver. ReapplyIfOn restores and reapplies against whichever
 * season is current now. Clear restores and switches off. Each write first records the prior
 * value, so Restore puts back exactly what Apply changed.
 */
using System.Collections.Generic;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 偽造大廳 BGM 資料供測試用（開發選單「大廳BGM假資料」）。
    ///
    /// 改的是記憶體裡目前季（SeasonClass）與其節慶（SeasonEventClass）的 LOBBY_BGM 欄位；
    /// 切換模式或關掉時還原成原值。預設關。
    /// </summary>
    public static class QA_LobbyBgmFake
    {
        public enum Mode
        {
            Off      = 0,
            Season   = 1,
            Festival = 2,
            Missing  = 3,
            Empty    = 4,
        }

        public const string SeasonAddress   = "SCENE07_BGM";
        public const string FestivalAddress = "SCENE08_BGM";
        public const string MissingAddress  = "QA_LOBBY_BGM_NOT_EXIST";

        /// <summary>
        /// Must equal the number of Mode members so that Next wraps from Empty (4) back to Off (0).
        /// </summary>
        const int ModeCount = 5;

        /// <summary>
        /// Keeps the chosen mode even where Current reports Off because the environment is not
        /// allowed.
        /// </summary>
        private static Mode _mode = Mode.Off;

        // 記原值，還原時寫回。
        private static readonly List<KeyValuePair<SeasonClass, string>> SeasonOriginals =
            new List<KeyValuePair<SeasonClass, string>>();
        private static readonly List<KeyValuePair<SeasonEventClass, string>> EventOriginals =
            new List<KeyValuePair<SeasonEventClass, string>>();

        public static Mode Current
        {
            // Outside environments that QA_MonsterTest allows, this reads Off, so Apply changes
            // nothing there.
            get { return QA_MonsterTest.IsAllowedEnvironment() ? _mode : Mode.Off; }
        }

        /// 按鈕：Off → Season → Festival → Missing → Empty → Off。回傳切完的模式。
        public static Mode Next()
        {
            Restore();

            // Examples: Missing (3) becomes 4, Empty; Empty (4) becomes 5 % 5 = 0, Off. Restore
            // runs first, so the new mode starts from the original values.
            _mode = (Mode)(((int)_mode + 1) % ModeCount);
            Apply();
            LobbyBgmResolver.NotifyChanged();
            return Current;
        }

        /// <summary>
        /// After the current season changes, this puts back the old season's values and fakes the
        /// new season. It does not notify LobbyBgmResolver.
        /// </summary>
        public static void ReapplyIfOn()
        {
            Restore();
            Apply();
        }

        public static void Clear()
        {
            Restore();
            // Resets the stored mode too, so Next would start again from Season. No change
            // notification is sent.
            _mode = Mode.Off;
        }

        public static string Label()
        {
            switch (Current)
            {
                case Mode.Season:   return "大廳BGM假資料：季曲";
                case Mode.Festival: return "大廳BGM假資料：節慶曲";
                case Mode.Missing:  return "大廳BGM假資料：不存在";
                case Mode.Empty:    return "大廳BGM假資料：全清空";
                default:            return "大廳BGM假資料：關";
            }
        }

        public static string Describe()
        {
            // Reads the live tables with any fake values in place, so the chosen-track field shows
            // what the resolver picks under the current mode.
            long now = SeasonTime.NowMs();

            SeasonClass current = Singleton<SeasonTable>.Inst.GetCurrent(now);
            if (current == null)
            {
                return Label() + "｜目前不在任何季（播 Lobby）";
            }

            int festivalCount = Singleton<SeasonEventTable>.Inst.GetFestivals(current.SEASON_ID).Count;
            SeasonEventClass festival =
                Singleton<SeasonEventTable>.Inst.GetLobbyBgmFestival(current.SEASON_ID, now);

            return string.Format("{0}｜季 {1}｜節慶列 {2}｜檔期內節慶 {3}｜選曲 {4}",
                Label(),
                current.SEASON_ID,
                festivalCount,
                festival != null ? festival.EVENT_ID.ToString() : "無",
                LobbyBgmResolver.Resolve(now) ?? "Lobby");
        }

        private static void Apply()
        {
            Mode mode = Current;
            if (mode == Mode.Off)
            {
                return;
            }

            SeasonClass current = Singleton<SeasonTable>.Inst.GetCurrent(SeasonTime.NowMs());
            if (current == null)
            {
                return;
            }

            // Season gives the season SeasonAddress and the festivals an empty string. Festival
            // gives the season SeasonAddress and the festivals FestivalAddress. Missing gives the
            // season MissingAddress and the festivals an empty string. Empty blanks both.
            string seasonValue =
                (mode == Mode.Season || mode == Mode.Festival) ? SeasonAddress :
                mode == Mode.Missing ? MissingAddress : string.Empty;

            string festivalValue =
                mode == Mode.Festival ? FestivalAddress : string.Empty;

            // The original value is saved before it is overwritten. Apply is called only after
            // Restore, so each list holds at most one pass of entries.
            SeasonOriginals.Add(new KeyValuePair<SeasonClass, string>(current, current.LOBBY_BGM));
            current.LOBBY_BGM = seasonValue;

            List<SeasonEventClass> festivals =
                Singleton<SeasonEventTable>.Inst.GetFestivals(current.SEASON_ID);
            foreach (SeasonEventClass festival in festivals)
            {
                EventOriginals.Add(new KeyValuePair<SeasonEventClass, string>(festival, festival.LOBBY_BGM));
                festival.LOBBY_BGM = festivalValue;
            }
        }

        private static void Restore()
        {
            foreach (KeyValuePair<SeasonClass, string> entry in SeasonOriginals)
            {
                entry.Key.LOBBY_BGM = entry.Value;
            }

            foreach (KeyValuePair<SeasonEventClass, string> entry in EventOriginals)
            {
                entry.Key.LOBBY_BGM = entry.Value;
            }

            // The lists are emptied after the values are written back, so a second Restore does
            // nothing.
            SeasonOriginals.Clear();
            EventOriginals.Clear();
        }
    }
}
