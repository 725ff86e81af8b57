/*
 * Carries one club race group round settlement and broadcasts it through EventMGR. Trigger fills a
 * single static event value and sends it, so listeners get the type and result from that call.
 */
using System;
using Utility.Event;

namespace Utility
{
    /// <summary>
    /// 社團競賽分組的一局結算（club|racegroupresult）。
    /// Outcome：1 勝 2 負 3 平 4 對手缺席 5 對手棄賽 6 自己棄賽。
    /// </summary>
    [Serializable]
    public class ClubRaceGroupResult
    {
        public int Outcome;
        public int Pace;
        /// <summary>本局推進（公尺）</summary>
        public long MatchM;
        /// <summary>計入社團的貢獻（有每日保底時與 MatchM 不同）</summary>
        public long ContribDelta;
        public long RoundNetBefore;
        public long RoundNetAfter;
        public long RoundContribAfter;
        public int ClubRankBefore;
        public int ClubRankAfter;
        public bool IsRankChanged;
        public int RunsLeft;
        public bool IsValid;
        public bool RunRefunded;
        public long MedalAdd;
    }

    /// <summary>
    /// 結算結果到達（ParseResult）。
    /// </summary>
    public struct ClubRaceGroupResultEvent
    {
        public enum EventType
        {
            ParseResult,
        }

        public EventType Type;
        public ClubRaceGroupResult Result;

        /// <summary>
        /// Every Trigger call shares this value, but SendNotify takes the struct by value, so each
        /// dispatch carries the fields set just before it.
        /// </summary>
        private static ClubRaceGroupResultEvent s_event;

        public static void Trigger(EventType type, ClubRaceGroupResult result)
        {
            s_event.Type = type;
            s_event.Result = result;
            EventMGR.SendNotify(s_event);
        }
    }
}
