/*
 * Text and number formatting for the club race group screens. Each SocietiesText pairs a dotted
 * key with a default Simplified Chinese string. The pace table is indexed by pace value, and
 * ClampPace keeps any pace inside it. SignedNumber and Meters use invariant thousands grouping, so
 * they give the same output in every locale.
 */
using System.Globalization;

namespace Utility
{
    /// <summary>
    /// 社團競賽分組的文案與數字格式。
    /// </summary>
    public static class SocietiesRaceGroupDefine
    {
        /// <summary>
        /// All keys share the RaceGroup. prefix; the second argument is the default text.
        /// </summary>
        public static readonly SocietiesText Title = new SocietiesText("RaceGroup.Title", "分组竞速");
        public static readonly SocietiesText ResultWin = new SocietiesText("RaceGroup.ResultWin", "胜");
        public static readonly SocietiesText ResultLose = new SocietiesText("RaceGroup.ResultLose", "负");
        public static readonly SocietiesText ResultTie = new SocietiesText("RaceGroup.ResultTie", "平");
        public static readonly SocietiesText ResultOpponentAbsent = new SocietiesText("RaceGroup.ResultOpponentAbsent", "对手缺席，本局按胜计，不消耗次数");
        public static readonly SocietiesText ResultOpponentForfeit = new SocietiesText("RaceGroup.ResultOpponentForfeit", "对手弃赛，本局按胜计");
        public static readonly SocietiesText ResultSelfForfeit = new SocietiesText("RaceGroup.ResultSelfForfeit", "你已弃赛，本局按负计");
        public static readonly SocietiesText ResultRunRefunded = new SocietiesText("RaceGroup.ResultRunRefunded", "本局次数已退还");
        public static readonly SocietiesText ResultDailyFloor = new SocietiesText("RaceGroup.ResultDailyFloor", "贡献已按每日保底计算");
        /// <summary>
        /// Three placeholders in order: {0}, {1}, then {2} followed by the metre unit.
        /// </summary>
        public static readonly SocietiesText ResultPaceLine = new SocietiesText("RaceGroup.ResultPaceLine", "{0}・{1} {2}m");
        public static readonly SocietiesText ResultMatchM = new SocietiesText("RaceGroup.ResultMatchM", "本局推进");
        public static readonly SocietiesText ResultContrib = new SocietiesText("RaceGroup.ResultContrib", "社团贡献");
        public static readonly SocietiesText ResultRoundNet = new SocietiesText("RaceGroup.ResultRoundNet", "本轮净推进");
        public static readonly SocietiesText ResultRoundContrib = new SocietiesText("RaceGroup.ResultRoundContrib", "本轮贡献(社团)");
        public static readonly SocietiesText ResultClubRank = new SocietiesText("RaceGroup.ResultClubRank", "社团名次");
        public static readonly SocietiesText ResultValid = new SocietiesText("RaceGroup.ResultValid", "有效");
        public static readonly SocietiesText RoundLeft = new SocietiesText("RaceGroup.RoundLeft", "剩余次数");
        /// <summary>
        /// RoundLeftCount and MyRank each take a single number in {0}.
        /// </summary>
        public static readonly SocietiesText RoundLeftCount = new SocietiesText("RaceGroup.RoundLeftCount", "剩余 {0} 次");
        public static readonly SocietiesText MyRank = new SocietiesText("RaceGroup.MyRank", "第 {0} 名");
        public static readonly SocietiesText MyRankNone = new SocietiesText("RaceGroup.MyRankNone", "--");

        /// <summary>+1,200 / -300 / 0</summary>
        public static string SignedNumber(long v)
        {
            string number = v.ToString("N0", CultureInfo.InvariantCulture);
            // Only positive values get an explicit plus; negatives keep their own minus and zero
            // stays bare: 1200 → "+1,200", -300 → "-300", 0 → "0".
            return v > 0 ? "+" + number : number;
        }

        public static string Meters(long v, bool signed)
        {
            // Appends "m" to either form: Meters(1200, true) → "+1,200m", Meters(-300, false) →
            // "-300m".
            return (signed ? SignedNumber(v) : v.ToString("N0", CultureInfo.InvariantCulture)) + "m";
        }
    }

    /// <summary>
    /// 配速名稱（Pace 0..4）。
    /// </summary>
    public static class ClubRaceGroupPaceDefine
    {
        /// <summary>
        /// The index equals the pace value, so the array length of 5 sets the valid range for
        /// ClampPace.
        /// </summary>
        public static readonly SocietiesText[] PaceName =
        {
            new SocietiesText("RaceGroup.Pace0", "稳步"),
            new SocietiesText("RaceGroup.Pace1", "加速"),
            new SocietiesText("RaceGroup.Pace2", "疾驰"),
            new SocietiesText("RaceGroup.Pace3", "冲刺"),
            new SocietiesText("RaceGroup.Pace4", "极速"),
        };

        public static int ClampPace(int pace)
        {
            // Out-of-range paces snap to the nearest end: -1 → 0, 7 → 4.
            return pace < 0 ? 0 : pace >= PaceName.Length ? PaceName.Length - 1 : pace;
        }
    }
}
