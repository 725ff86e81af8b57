/*
 * Loads the season table from JSON and keeps its rows sorted by start time. It indexes them by
 * season ID, shop target and season-coin item TARGET_ID, and answers which season covers a given
 * moment in Unix milliseconds. SaveData rebuilds every collection from scratch and then runs
 * Verify, which logs bad rows without removing them. Until a load happens, lookups find nothing.
 * SeasonTime supplies the clock and the +08:00 day arithmetic. SeasonDateConverter turns JSON time
 * fields into milliseconds during deserialization. The coin index is filled from the item table
 * only while SaveData runs, so that table's contents at that moment decide which coins resolve.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 季表：資料格式是 ["Seasons", [一列一季...]]。
    /// GetCurrent 依這張表的期間推算目前是哪一季。
    /// </summary>
    public class SeasonTable : Singleton<SeasonTable>
    {
        /// <summary>
        /// Used both as the key passed to the deserializer and as the prefix of every TableCheck
        /// entry and log line written for this table.
        /// </summary>
        public const string TableName = "Seasons";

        /// <summary>
        /// All kept rows, sorted by START_TIME ascending after each load; GetCurrent's backward
        /// scan and Verify's overlap check both depend on that order.
        /// </summary>
        private List<SeasonClass> _all = new List<SeasonClass>();

        // SEASON_ID／SHOP_TARGET／對到的幣 TARGET_ID 各建一份索引
        private Dictionary<int, SeasonClass> _dictByID = new Dictionary<int, SeasonClass>();
        /// <summary>
        /// Filled in the source order before sorting, so when two rows share a SHOP_TARGET the
        /// later row in the data is the one found.
        /// </summary>
        private Dictionary<string, SeasonClass> _dictByShopTarget = new Dictionary<string, SeasonClass>();
        /// <summary>
        /// Keys are item TARGET_IDs resolved through the item table while SaveData runs; this index
        /// is not refreshed if the item table changes afterwards.
        /// </summary>
        private Dictionary<string, SeasonClass> _dictByCoinTarget = new Dictionary<string, SeasonClass>();

        /// <summary>是否已收到並載入季表資料</summary>
        public bool IsFromServer { get; private set; }

        /// <summary>
        /// 設定清單帶下來的季表 — IsFromSpecList 的來源。
        /// 走的是 <see cref="SaveData"/>，與一般載入同一套驗證。
        /// </summary>
        public void SaveSpecList(string data)
        {
            SaveData(data);
            // True only when this load succeeded and kept at least one season; because SaveData
            // clears the flag, a later plain SaveData call turns it off again.
            IsFromSpecList = IsFromServer && _all.Count > 0;
        }

        /// <summary>
        /// 資料是否來自設定清單（且至少有一季）。
        /// </summary>
        public bool IsFromSpecList { get; private set; }

        /// <summary>設定原始資料 — 每次載入都會先清空舊資料</summary>
        public void SaveData(string data)
        {
            // Both flags and all four containers are replaced before any parsing, so an empty load
            // leaves no seasons behind rather than the previous table.
            IsFromServer = false;
            IsFromSpecList = false;
            _all = new List<SeasonClass>();
            _dictByID = new Dictionary<int, SeasonClass>();
            _dictByShopTarget = new Dictionary<string, SeasonClass>();
            _dictByCoinTarget = new Dictionary<string, SeasonClass>();

            // Null or empty input records a Missing entry and exits with IsFromServer still false.
            if (string.IsNullOrEmpty(data))
            {
                Singleton<TableCheck>.Inst.CheckTableList.Add($"{TableName} _ Missing");
                return;
            }

            // Each element wraps one season under Setting; null elements and rows without a
            // positive SEASON_ID are dropped below.
            var list = TableJson.DeserializeList<SeasonParse>(data, TableName);
            foreach (var parse in list)
            {
                var setting = parse?.Setting;
                if (setting != null && setting.SEASON_ID > 0)
                {
                    // A duplicate SEASON_ID keeps both rows in _all, while _dictByID ends up
                    // pointing to the later one.
                    _all.Add(setting);
                    _dictByID[setting.SEASON_ID] = setting; // 讀不到 SEASON_ID 的列直接忽略
                    if (!string.IsNullOrEmpty(setting.SHOP_TARGET))
                        _dictByShopTarget[setting.SHOP_TARGET] = setting;

                    // Resolves SEASON_COIN by item name; an empty result, meaning no coin or no
                    // matching item, simply leaves the season out of the coin index.
                    string coinTargetID = GetSeasonCoinTargetID(setting);
                    if (!string.IsNullOrEmpty(coinTargetID))
                        _dictByCoinTarget[coinTargetID] = setting; // 重複時以後者為準
                }
            }

            // Only _all is reordered here; the dictionaries are unaffected. Example: rows starting
            // at 300 and 100 end up as [100, 300].
            _all.Sort((a, b) => a.START_TIME.CompareTo(b.START_TIME));

            // Null elements also count toward this difference, since only kept rows enter _all.
            if (_all.Count < list.Count) // 有列被略過時留下日誌
                Debug.LogError($"[{TableName}] {list.Count - _all.Count} 列 SEASON_ID 讀不到已略過（共 {list.Count} 列），請檢查欄位名");

            // Reached whenever the input was non-empty, so IsFromServer turns true even if every
            // row was dropped; it means the data arrived, not that seasons exist.
            Singleton<TableCheck>.Inst.CheckTableList.Add($"{TableName} _ True");
            IsFromServer = true;
            // Runs on the sorted list, so its overlap check compares each season only with the one
            // that starts just before it.
            Verify();
        }

        /// <summary>
        /// Returns the live list, so a caller that modifies it changes what GetCurrent scans.
        /// </summary>
        public List<SeasonClass> GetAll() => _all;

        /// <summary>
        /// Null for unknown IDs, including zero or negative ones, which never enter the index.
        /// </summary>
        public SeasonClass FindByID(int seasonID) => _dictByID.TryGetValue(seasonID, out var data) ? data : null;

        /// <summary>目前處在哪一季（左閉右開）。有重疊時選開始最晚的那一季。</summary>
        public SeasonClass GetCurrent(long nowMs)
        {
            // Scans from the latest start backwards, so the first hit has the greatest START_TIME.
            // Example: with A [100, 300) and B [200, 400), nowMs 250 matches both and returns B;
            // 350 returns B; 450 returns null. END_TIME 0 means no end, so such a season matches
            // every nowMs from its start on.
            for (int i = _all.Count - 1; i >= 0; i--)
                if (_all[i].IsActive(nowMs))
                    return _all[i];

            return null;
        }

        /// <summary>用 <see cref="SeasonTime.NowMs"/> 判定目前季。</summary>
        public SeasonClass GetCurrent() => GetCurrent(SeasonTime.NowMs());

        /// <summary>依商城目標 ID 找對應的季</summary>
        public SeasonClass FindByShopTarget(string shopTarget) =>
            string.IsNullOrEmpty(shopTarget) ? null : _dictByShopTarget.TryGetValue(shopTarget, out var data) ? data : null;

        /// <summary>從物品表找季幣（季幣填「名稱」交叉對應）</summary>
        public static ItemClass GetSeasonCoinItem(SeasonClass season)
        {
            // Null season or blank SEASON_COIN gives null without touching the item table;
            // otherwise the item table decides by name.
            return season == null || string.IsNullOrEmpty(season.SEASON_COIN)
                ? null
                : Singleton<ItemTable>.Inst.FindDataByName(season.SEASON_COIN);
        }

        /// <summary>季幣在物品表的 TARGET_ID；沒有季幣就回傳空字串。</summary>
        public static string GetSeasonCoinTargetID(SeasonClass season) =>
            GetSeasonCoinItem(season)?.TARGET_ID ?? string.Empty;

        /// <summary>目前那一季的季幣 TARGET_ID — 沒有就回傳空字串</summary>
        public string GetCurrentSeasonCoinTargetID(long nowMs) => GetSeasonCoinTargetID(GetCurrent(nowMs));

        /// <summary>
        /// 這顆季幣所屬的季是否已結束。非季幣一律回傳 false。
        /// </summary>
        public bool IsExpiredSeasonCoin(string prizeType, string targetID, long nowMs)
        {
            // Before a successful load, for prize types other than ActivityCoin, or for a blank
            // target, the answer is false; an unknown targetID also falls through to false below.
            if (!IsFromServer || prizeType != "ActivityCoin" || string.IsNullOrEmpty(targetID))
                return false;

            // END_TIME is exclusive, as in IsActive: at nowMs == END_TIME the coin is already
            // expired. An empty END_TIME (0) means no end, so that coin never expires.
            return _dictByCoinTarget.TryGetValue(targetID, out var season) && season.END_TIME > 0 && nowMs >= season.END_TIME;
        }

        /// <summary>
        /// Only logs errors; offending seasons stay in _all and in every index.
        /// </summary>
        private void Verify()
        {
            for (int i = 0; i < _all.Count; i++)
            {
                var season = _all[i];

                // Requires a positive START_TIME and an END_TIME after it, so an open-ended season
                // with END_TIME 0 is still reported here even though InRange would accept it.
                if (season.START_TIME <= 0 || season.END_TIME <= season.START_TIME)
                    Debug.LogError($"[{TableName}] SEASON_ID {season.SEASON_ID} 期間不合法（START {season.START_TIME}／END {season.END_TIME}）");

                // 期間重疊時 GetCurrent 會選錯 — 表內先確保不重疊
                if (i > 0 && season.START_TIME < _all[i - 1].END_TIME)
                    Debug.LogError($"[{TableName}] SEASON_ID {season.SEASON_ID} 與 {_all[i - 1].SEASON_ID} 期間重疊");

                // SEASON_COIN 填的是「物品名稱」，要在物品表找得到
                if (string.IsNullOrEmpty(GetSeasonCoinTargetID(season)))
                    Debug.LogError($"[{TableName}] SEASON_ID {season.SEASON_ID} 的 SEASON_COIN「{season.SEASON_COIN}」在物品表查不到");

                // 番外劇情一定成對：有開播時間就要有劇情名稱（反過來也是）
                if (string.IsNullOrEmpty(season.EXTRA_STORY_KEY) != (season.EXTRA_STORY_OPEN_TIME <= 0))
                    Debug.LogError($"[{TableName}] SEASON_ID {season.SEASON_ID} 番外劇情 EXTRA_STORY_KEY「{season.EXTRA_STORY_KEY}」與 EXTRA_STORY_OPEN_TIME {season.EXTRA_STORY_OPEN_TIME} 要同時填");
                else if (season.HasExtraStory && !season.IsActive(season.EXTRA_STORY_OPEN_TIME))
                    Debug.LogError($"[{TableName}] SEASON_ID {season.SEASON_ID} 番外開播時間 {season.EXTRA_STORY_OPEN_TIME} 不在季內");
            }
        }
    }

    /// <summary>
    /// 設定資料表的包裝 — 對齊 SkillParse 的打法。
    /// </summary>
    [Serializable]
    public class SeasonParse
    {
        public int ID;
        public SeasonClass Setting;
    }

    /// <summary>
    /// One season row. Times are Unix milliseconds, and date strings in the source are read as
    /// +08:00 wall-clock time by SeasonDateConverter.
    /// </summary>
    [Serializable]
    public class SeasonClass
    {
        public int SEASON_ID;
        public string SEASON_NAME;
        [Newtonsoft.Json.JsonConverter(typeof(EmptyAsZeroIntConverter))]
        public int NAME_ID;

        /// <summary>季的開始時間（東八時間，毫秒）</summary>
        [Newtonsoft.Json.JsonConverter(typeof(SeasonDateConverter))]
        public long START_TIME;

        /// <summary>季的結束時間（東八時間，毫秒）</summary>
        [Newtonsoft.Json.JsonConverter(typeof(SeasonDateConverter))]
        public long END_TIME;

        /// <summary>主視覺圖檔</summary>
        public string MAIN_VISUAL;
        [Newtonsoft.Json.JsonConverter(typeof(EmptyAsZeroIntConverter))]
        public int FOCUS_CHARACTER_ID;

        /// <summary>
        /// 季幣：這一季專屬的幣（填物品名稱）。
        /// </summary>
        public string SEASON_COIN;
        [Newtonsoft.Json.JsonConverter(typeof(EmptyAsZeroIntConverter))]
        public int PASS_TICKET_ID;

        /// <summary>對應到商城目標 ID</summary>
        public string SHOP_TARGET;

        /// <summary>1 = 這一季有章回劇情</summary>
        [Newtonsoft.Json.JsonConverter(typeof(EmptyAsZeroIntConverter))]
        public int RECAP_STORY;

        /// <summary>
        /// 番外劇情的劇情名稱。空白代表沒有番外劇情。
        /// </summary>
        public string EXTRA_STORY_KEY;
        /// <summary>
        /// Uses the same date parsing as START_TIME; HasExtraStory needs this positive together
        /// with a non-blank EXTRA_STORY_KEY.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(SeasonDateConverter))]
        public long EXTRA_STORY_OPEN_TIME;

        /// <summary>本季主頁 BGM 的鍵</summary>
        public string LOBBY_BGM;

        /// <summary>是否有章回劇情</summary>
        public bool HasRecapStory => RECAP_STORY == 1;
        /// <summary>
        /// Both halves must be set; Verify logs any row that fills only one of them.
        /// </summary>
        public bool HasExtraStory => !string.IsNullOrEmpty(EXTRA_STORY_KEY) && EXTRA_STORY_OPEN_TIME > 0;

        /// <summary>番外劇情是否已開播</summary>
        public bool IsExtraStoryOpen(long nowMs) => HasExtraStory && nowMs >= EXTRA_STORY_OPEN_TIME;

        /// <summary>nowMs 是不是在這一季裡（左閉右開）</summary>
        public bool IsActive(long nowMs) => SeasonTime.InRange(START_TIME, END_TIME, nowMs);
    }

    /// <summary>
    /// 季表共用的時間函數 — 存的是毫秒的 long，不用 DateTime。
    /// </summary>
    public static class SeasonTime
    {
        /// <summary>
        /// One day in milliseconds: 24 × 60 × 60 × 1000.
        /// </summary>
        public const long MsPerDay = 86_400_000L;

        /// <summary>
        /// 季表時間欄位的時區：固定東八（+0800），與本機時區無關。
        /// </summary>
        public static readonly TimeSpan ServerUtcOffset = TimeSpan.FromHours(8);

        // 「2027/6/7」這種日期字串
        private static readonly string[] DateFormats =
        {
            "yyyy/M/d", "yyyy/M/d H:mm", "yyyy/M/d H:mm:ss",
            "yyyy-M-d", "yyyy-M-d H:mm", "yyyy-M-d H:mm:ss",
        };

        /// <summary>
        /// Written only by SyncPlayerNow and ResetPlayerNow; NowMs extrapolates from these three
        /// fields.
        /// </summary>
        private static bool _hasPlayerNow;
        private static long _playerNowAtSync;
        /// <summary>
        /// Unity realtime in seconds at the last sync; it is unaffected by timeScale, so slowing or
        /// pausing game time does not slow the extrapolated clock.
        /// </summary>
        private static float _realtimeAtSync;

        /// <summary>是否收過玩家當下的時間戳</summary>
        public static bool HasPlayerNow => _hasPlayerNow;

        /// <summary>
        /// 目前時間（毫秒）：收過玩家時間戳就以它為準加上經過的時間；
        /// 還沒收過就用伺服器時間。
        /// </summary>
        public static long NowMs()
        {
            // Without a synced timestamp, the server schedule's ServerNow is returned as is.
            if (!_hasPlayerNow)
                return Singleton<ServerSchedule>.Inst.ServerNow;

            // Elapsed realtime seconds are scaled to milliseconds. Example: synced with 5,000,000
            // ms at realtime 10.0 s, a call at realtime 12.5 s returns 5,002,500.
            return _playerNowAtSync + (long)((Time.realtimeSinceStartup - _realtimeAtSync) * 1000f);
        }

        /// <summary>
        /// 收到玩家當下的時間戳（單位：毫秒）時呼叫。
        /// </summary>
        public static void SyncPlayerNow(long playerNowMs)
        {
            // Zero or negative timestamps are ignored, and any earlier sync stays in effect.
            if (playerNowMs <= 0)
                return;

            _playerNowAtSync = playerNowMs;
            // Captured together with the timestamp so later NowMs calls measure elapsed time from
            // this exact point.
            _realtimeAtSync = Time.realtimeSinceStartup;
            _hasPlayerNow = true;
        }

        /// <summary>退出登入時把記錄清掉，避免換帳號後還用前一個帳號的時間</summary>
        public static void ResetPlayerNow()
        {
            // From here on NowMs falls back to ServerNow until the next SyncPlayerNow, which also
            // overwrites _realtimeAtSync.
            _hasPlayerNow = false;
            _playerNowAtSync = 0;
        }

        /// <summary>
        /// 把 json 裡的時間欄位轉成毫秒。支援：
        /// ・"1653797099000"（毫秒數值字串）
        /// ・"2027/6/7" 等日期字串 — 一律是東八時間
        /// 空白視為 0。
        /// </summary>
        public static bool TryParseMs(string raw, out long ms)
        {
            ms = 0;
            if (string.IsNullOrWhiteSpace(raw))
                return true; // 空白 = 0

            string trimmed = raw.Trim();

            // Digit-only text is tried first, so any integer string is taken as milliseconds even
            // if it could also be read as a date.
            if (long.TryParse(trimmed, System.Globalization.NumberStyles.Integer, CultureInfo.InvariantCulture, out ms))
                return true;

            // Exact formats under the invariant culture accept one- or two-digit month, day and
            // hour, with slashes or hyphens. DateTimeStyles.None leaves the Kind unspecified,
            // which the DateTimeOffset constructor below needs in order to accept a +08:00 offset
            // whatever the device time zone is.
            if (!DateTime.TryParseExact(trimmed, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dt))
                return false;

            // The wall-clock value is pinned to +08:00 before conversion, so midnight in a date
            // string becomes 16:00 UTC on the previous day.
            ms = new DateTimeOffset(dt, ServerUtcOffset).ToUnixTimeMilliseconds();
            return true;
        }

        /// <summary>那一刻在東八時間是哪一天</summary>
        public static DateTime DateOf(long ms)
        {
            // Shifts the instant into +08:00 before taking the date, so day boundaries fall at
            // midnight there and not on the device. DayIndex relies on this: a start at 23:00 and
            // a now at 01:00 the next day are two hours apart but give day 2.
            var dt = DateTimeOffset.FromUnixTimeMilliseconds(ms).ToOffset(ServerUtcOffset);
            return dt.Date;
        }

        /// <summary>現在處於這一段期間第幾天（第一天為 1）</summary>
        public static int DayIndex(long startMs, long nowMs) =>
            // 用「日期差」算，同一天內不同時刻也是同一天
            (int)(DateOf(nowMs) - DateOf(startMs)).TotalDays + 1;

        /// <summary>nowMs 是否在期間內（左閉右開；endMs &lt;= 0 表示沒有結束時間）</summary>
        public static bool InRange(long startMs, long endMs, long nowMs) =>
            nowMs >= startMs && (endMs <= 0 || nowMs < endMs);
    }

    /// <summary>日期欄位的解析（季表的時間欄位）— 轉成毫秒的 long</summary>
    public sealed class SeasonDateConverter : Newtonsoft.Json.JsonConverter
    {
        /// <summary>
        /// With CanWrite false the serializer does not call WriteJson when writing.
        /// </summary>
        public override bool CanWrite => false;
        public override bool CanConvert(Type objectType) => objectType == typeof(long);

        public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType,
            object existingValue, Newtonsoft.Json.JsonSerializer serializer)
        {
            // JSON null becomes 0, which the season code treats as no time. Integers and floats
            // are taken as milliseconds directly, and strings go through TryParseMs.
            switch (reader.TokenType)
            {
                case Newtonsoft.Json.JsonToken.Null:
                    return (long)0;
                case Newtonsoft.Json.JsonToken.Integer:
                case Newtonsoft.Json.JsonToken.Float:
                    // Convert.ToInt64 rounds a fractional value to the nearest integer.
                    return Convert.ToInt64(reader.Value, CultureInfo.InvariantCulture);
                case Newtonsoft.Json.JsonToken.String:
                    string raw = reader.Value as string;
                    // A blank or whitespace string also succeeds here and yields 0.
                    if (SeasonTime.TryParseMs(raw, out long ms))
                        return ms;

                    // Unparseable text aborts deserialization, with the raw value in the message.
                    throw new Newtonsoft.Json.JsonSerializationException(
                        $"日期欄位格式不符（要 yyyy/m/d）：\"{raw}\"");
                // Booleans, objects, arrays and any other token types are rejected.
                default:
                    throw new Newtonsoft.Json.JsonSerializationException(
                        $"日期欄位收到非預期的 JSON 型別：{reader.TokenType}");
            }
        }

        public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value,
            Newtonsoft.Json.JsonSerializer serializer)
        {
            throw new NotSupportedException("SeasonDateConverter 只用於讀取資料表");
        }
    }

    /// <summary>
    /// 字串欄位的解析：null 轉成空字串，非字串的值轉成文字。
    /// </summary>
    public sealed class RawStringConverter : Newtonsoft.Json.JsonConverter
    {
        /// <summary>
        /// Read-only like the date converter; WriteJson is not reached during serialization because
        /// CanWrite is false.
        /// </summary>
        public override bool CanWrite => false;
        public override bool CanConvert(Type objectType) => objectType == typeof(string);

        public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType,
            object existingValue, Newtonsoft.Json.JsonSerializer serializer)
        {
            // Null becomes an empty string and a real string passes through. Any other token is
            // read whole and returned as compact JSON text: 12 gives "12", true gives "true", and
            // an object gives {"a":1} with no spaces.
            if (reader.TokenType == Newtonsoft.Json.JsonToken.Null)
                return string.Empty;

            if (reader.TokenType == Newtonsoft.Json.JsonToken.String)
                return reader.Value as string ?? string.Empty;

            // string 欄位卻遇到數字 / 布林 / 物件 → 轉成文字回填
            return Newtonsoft.Json.Linq.JToken.Load(reader).ToString(Newtonsoft.Json.Formatting.None);
        }

        public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value,
            Newtonsoft.Json.JsonSerializer serializer)
        {
            throw new NotSupportedException("RawStringConverter 只用於讀取資料表");
        }
    }
}
