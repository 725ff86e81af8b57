/*
 * Serializable shapes for the battle's table and room packets. Player is the shared record: one
 * type carries initial stats, hit and skill results, power changes and settlement data, so each
 * packet fills only the fields it sends and the rest keep their defaults. Table and room wrappers
 * each hold a list of Player. The card pool packets build on TableCardInfo through inheritance.
 * The classes without fields give their packets a type, but no field is ever read from them.
 */
using System;
using System.Collections.Generic;
using Utility;

namespace QUAMEDOR
{
    /// <summary>
    /// 桌上玩家資料（table|init 等封包的 Players）
    /// </summary>
    [Serializable]
    public class Player
    {
        public string Account = "";
        public string NickName = "";
        /// <summary>配對：賽季稱號與配對特效</summary>
        public int TitleID;
        public int MatchEffectID;
        public List<PosStateInfo> PosStateInfo;
        public int CharacterID;
        public int SkillID;
        public float MaxHP;
        public float Shield;
        /// <summary>
        /// TmpShield defaults to -1, the same none value HitResult documents for temporary shields,
        /// so a packet that omits it reads as having no shield rather than zero.
        /// </summary>
        public float TmpShield = -1;
        public int PowerLevel;
        public float PowerPercent;
        /// <summary>
        /// 技能釋放結果："Fail" 為失敗
        /// </summary>
        public string State = "";
        /// <summary>
        /// 受擊方式：Damage / Increase / TmpShield / Change
        /// </summary>
        public string HitMode = "";
        /// <summary>
        /// HitStatus 的整數值
        /// </summary>
        public int HitStatus;
        public SkillHit SkillHit;
        public SkillRelease SkillRelease;
        /// <summary>
        /// AddResult, Awards and PassTickets start as empty lists, so a packet that lacks these
        /// keys leaves an empty list rather than null.
        /// </summary>
        public List<HitResult> AddResult = new List<HitResult>();
        /// <summary>
        /// 結算：0 敗、1 勝、2 平手
        /// </summary>
        public int ResultType;
        public int Score;
        public int AddScore;
        public int HP;
        public List<ResultAwardItemData> Awards = new List<ResultAwardItemData>();
        public List<PassTicketInfo> PassTickets = new List<PassTicketInfo>();
        /// <summary>本局總攻擊傷害（結算）</summary>
        public long StatisticsTotalDmgAtkValue;
        /// <summary>社團日王結算（評級 S/A/B/C）；非日王為 null</summary>
        public ClubDailyBossResult ClubDailyBoss;

        /// <summary>
        /// 一般通行證（Type 0）；沒有回傳 null
        /// </summary>
        public PassTicketInfo FindNormalPassTicket()
        {
            // The null-conditional covers a PassTickets list that is itself null. Null entries are
            // skipped, the first Type 0 ticket found is returned, and any later ones are ignored.
            return PassTickets?.Find(t => t != null && t.Type == PassTicketInfo.TypeNormal);
        }
    }

    [Serializable]
    public class ClubDailyBossResult
    {
        public string Grade;
    }

    /// <summary>
    /// 社團週王結算紀錄（本次傷害）
    /// </summary>
    [Serializable]
    public class TableFinishCDBInfo
    {
        /// <summary>
        /// The -1 default remains when the packet carries no Damage, which lets that case be told
        /// apart from a real zero.
        /// </summary>
        public long Damage = -1;
    }

    /// <summary>
    /// 結算時的通行證經驗：今日已得 / 今日上限、等級、加成倍率
    /// </summary>
    [Serializable]
    public class PassTicketInfo
    {
        /// <summary>
        /// TypeNormal is the only named type and is the value FindNormalPassTicket searches for.
        /// </summary>
        public const int TypeNormal = 0;
        public int Type;
        public int ExpLv;
        public int ExpGained;
        public int ExpDailyMax;
        public float ExpUpStateValue;
    }

    /// <summary>
    /// 桌子結算 table|result
    /// </summary>
    [Serializable]
    public class TableResult
    {
        public List<Player> Players = new List<Player>();
        public int CurRoundCount;
        public int MaxRoundCount;
    }

    /// <summary>
    /// 受擊狀態（Player.HitStatus）
    /// </summary>
    public enum HitStatus
    {
        /// <summary>
        /// The declaration order fixes the integers 0 to 6 that Player.HitStatus carries, so
        /// reordering the members changes how received values map to states.
        /// </summary>
        Normal,
        Crit,
        Increase,
        Immune,
        ShieldBlock,
        Parry,
        Invincible,
    }

    /// <summary>
    /// 一次技能命中：TimeArgs[0] 命中表現總時長（毫秒）；TotalTimeArgs[2] 連擊結束時間點
    /// </summary>
    [Serializable]
    public class SkillHit
    {
        public int SkillID;
        public string ReleaseAccount = "";
        /// <summary>
        /// HitIsEnd defaults to true, so a hit packet without this field is treated as the final
        /// segment.
        /// </summary>
        public bool HitIsEnd = true;
        /// <summary>
        /// Both time lists start empty. Check Count before reading TimeArgs[0] or TotalTimeArgs[2],
        /// because a packet may send fewer entries.
        /// </summary>
        public List<long> TimeArgs = new List<long>();
        public List<long> TotalTimeArgs = new List<long>();
        public List<HitResult> HitResult = new List<HitResult>();
    }

    /// <summary>
    /// 單段命中前後數值；護盾、臨時護盾 -1 表示沒有
    /// </summary>
    [Serializable]
    public class HitResult
    {
        public float BeforeHP;
        public float AffterHP;
        public float BeforeMaxHP;
        public float AffterMaxHP;
        public float BeforeShield;
        public float AffterShield;
        public float BeforeTmpShield = -1;
        public float AffterTmpShield = -1;
        public int BeforePowerLevel;
        public float BeforePowerPercent;
        public int AffterPowerLevel;
        public float AffterPowerPercent;
    }

    /// <summary>
    /// 技能釋放前後的能量
    /// </summary>
    [Serializable]
    public class SkillRelease
    {
        public int BeforePowerLevel;
        public float BeforePowerPercent;
        public int AffterPowerLevel;
        public float AffterPowerPercent;
    }

    /// <summary>
    /// 位置狀態：一個位置上的狀態列表
    /// </summary>
    [Serializable]
    public class PosStateInfo
    {
        /// <summary>
        /// Status has no initializer and stays null when the packet omits it.
        /// </summary>
        public List<PosStatus> Status;
    }

    /// <summary>
    /// TimeArgs：[0] 總時長、[1] 剩餘時間、[2] 結束時間點
    /// </summary>
    [Serializable]
    public class PosStatus
    {
        /// <summary>
        /// TimeArgs has no initializer, so it is null when absent. Check its Count before indexing
        /// [1] or [2].
        /// </summary>
        public List<long> TimeArgs;
    }

    /// <summary>
    /// 桌子初始化 table|init
    /// </summary>
    [Serializable]
    public class TableInit
    {
        /// <summary>
        /// TableInitComment accepts this packet only when e is 0 and ErrString is empty.
        /// </summary>
        public int e;
        public string ErrString = "";
        public long RoundID;
        public List<Player> Players = new List<Player>();
        public string FriendInviterAccount = "";
        public string ChapterMainKey = "";
        public string ChapterCharacterKey = "";
    }

    [Serializable]
    public class TablePosState
    {
        public List<Player> Players = new List<Player>();
    }

    /// <summary>
    /// 桌面推送：命中、技能釋放、技能中斷、加能量、結算，各帶 Players
    /// </summary>
    [Serializable] public class TableHit { public List<Player> Players = new List<Player>(); }
    [Serializable] public class TableSkillRelease { public List<Player> Players = new List<Player>(); }
    [Serializable] public class TableSkillBreak { public List<Player> Players = new List<Player>(); }
    [Serializable] public class TableAddPower { public List<Player> Players = new List<Player>(); }

    /// <summary>
    /// 卡池推送 table|cardInfo：Account 一方的卡池（16 格，每列 4 格，第 0 列在最下；空格為 null），新卡落入空格
    /// </summary>
    [Serializable]
    public class TableCardInfo
    {
        public string Account = "";
        /// <summary>
        /// Entries may be null for empty slots, so check each entry before reading it.
        /// </summary>
        public List<CardInfo> CardList = new List<CardInfo>();
    }

    /// <summary>
    /// 選卡 table|selectCard：選走的卡離開卡池，同行上方的卡落下一格；isMoveCardList 為移動的卡的原格位，MoveCardList 為新格位
    /// </summary>
    [Serializable]
    public class TableSelectCard : TableCardInfo
    {
        /// <summary>
        /// Because this class derives from TableCardInfo, these packets and the two classes below
        /// also carry Account and CardList.
        /// </summary>
        public List<int> MoveCardList = new List<int>();
        public List<int> isMoveCardList = new List<int>();
    }

    /// <summary>
    /// 取消選卡 table|unselectCard：卡回到原來那行，自該行頂格落到最上面的空格
    /// </summary>
    [Serializable] public class TableUnselectCard : TableSelectCard { }

    /// <summary>
    /// 取消選取 table|cancelSelect（技能沒放出去）：選走的卡全部落回原來那行
    /// </summary>
    [Serializable] public class TableCancelSelect : TableSelectCard { }

    /// <summary>
    /// 暫停時（Reset 快照）雙方的卡池
    /// </summary>
    [Serializable]
    public class TableCardInfoPause
    {
        /// <summary>
        /// Holds one TableCardInfo per side, each identified by its own Account.
        /// </summary>
        public List<TableCardInfo> CardInfos = new List<TableCardInfo>();
    }

    [Serializable]
    public class TableFight
    {
        /// <summary>
        /// OverTimeArgs has no initializer, so it is null when the packet leaves it out.
        /// </summary>
        public List<long> OverTimeArgs;
    }

    /// <summary>
    /// 公平配組房間 room|normalMatch
    /// </summary>
    [Serializable]
    public class RoomNormalMatch
    {
        public List<Player> Players = new List<Player>();
    }

    /// <summary>
    /// 組隊 / 社團競賽房間 room|groupMatch、room|cRG
    /// </summary>
    [Serializable]
    public class RoomGroupMatch
    {
        /// <summary>
        /// Players has no initializer, unlike the other wrappers, so it is null when the packet
        /// omits it.
        /// </summary>
        public List<Player> Players;

        /// <summary>
        /// 房間玩家套用本場記住的機器人暱稱
        /// </summary>
        public void ApplyBotNames()
        {
            // Players is passed to BotNickNameTool as is, so it may be null at this point.
            BotNickNameTool.Apply(Players);
        }
    }

    // 以下封包內容目前只被轉交、保存
    [Serializable] public class TableAnimation { }
    [Serializable] public class UserCancelSelect { }
    [Serializable] public class TableBuff { }
    [Serializable] public class TableSkillProgres { }
    [Serializable] public class TableFrozen { }
    [Serializable] public class TableSkillWaittingRelease { }
    [Serializable] public class FightTip { }
    [Serializable] public class BuffClass { }
    [Serializable] public class AnomalyStateTimeInfo { }
}

namespace Utility
{
    /// <summary>
    /// These two field-less types live in the Utility namespace rather than QUAMEDOR.
    /// </summary>
    [Serializable] public class TableOverTimeInfo { }
    [Serializable] public class TableBoardstateInfo { }
}
