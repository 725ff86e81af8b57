/*
 * Constant routing keys for battle-module server packets, each written as category|action, so
 * senders and handlers share one string instead of retyping it. The user-prefixed keys come first
 * and the table-prefixed keys start at TableHit. Any match against these keys depends on the exact
 * spelling and casing of each value.
 */
namespace QUAMEDOR
{
    /// <summary>
    /// 對戰模組的伺服器封包目標（category|action，大小寫照伺服器）
    /// </summary>
    public class GameNormalS2CEvent
    {
        public const string UserReady = "user|ready";
        public const string UserSelectCard = "user|selectCard";
        public const string UserUnselectCard = "user|unselectCard";
        public const string UserReleaseSkill = "user|releaseSkill";
        public const string UserReset = "user|reset";
        public const string UserGiveup = "user|giveup";
        public const string UserEmoji = "user|emoji";
        public const string TableHit = "table|hit";
        public const string TableSkillRelease = "table|skillRelease";
        public const string TableSkillBreak = "table|skillBreak";
        public const string TableAddPower = "table|addPower";
        public const string TableCardInfo = "table|cardInfo";
        public const string TableSelectCard = "table|selectCard";
        public const string TableUnselectCard = "table|unselectCard";
        public const string TableCancelSelect = "table|cancelSelect";
        public const string TablePosState = "table|posState";
    }
}
