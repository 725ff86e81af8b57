/*
 * Defines the single payload carrier for game-side notifications and the one static call that
 * publishes it. GameEvent has one field per packet type plus a GameEventType tag. Trigger writes
 * every field of a shared static instance from its parameters and hands that instance to
 * EventMGR.SendNotify. Each call overwrites all fields, so a payload from an earlier call is never
 * left behind: any parameter not passed goes out as null, or as QuitRoomType.Null. Callers pass
 * payloads by position, so the parameter order of Trigger, not the field order, decides where a
 * payload must go.
 */
using Cysharp.Threading.Tasks;
using Public;
using Utility;
using Newtonsoft.Json.Linq;
using Public.Tools;
using System;
using UnityEngine;

namespace QUAMEDOR
{
    public struct GameEvent
    {
        /// <summary>
        /// Receivers read this tag to know which of the payload fields below carries the data for
        /// this notification.
        /// </summary>
        public GameEventType Type;
        public QuitRoomType QuitRoomType;
        public UserReady UserReady;
        public UserSelectCard UserSelectCard;
        public UserUnselectCard UserUnselectCard;
        public UserReleaseSkill UserReleaseSkill;
        public UserCancelSelect UserCancelSelect;
        public TableInit TableInit;
        public TableCardInfo TableCardInfo;
        public TableCardInfoPause TableCardInfoPause;
        public TableFight TableFight;
        public TableResult TableResult;
        public TableHit TableHit;
        public TableBuff TableBuff;
        public TableSkillProgres TableSkillProgres;
        public TableSkillRelease TableSkillRelease;
        public TableSkillBreak TableSkillBreak;
        public TableCancelSelect TableCancelSelect;

        public TableSelectCard TableSelectCard;
        public TableUnselectCard TableUnselectCard;
        public TablePosState TablePosState;
        public TableFrozen TableFrozen;
        public TableSkillWaittingRelease TableSkillWaittingRelease;
        public UserResetInfo UserResetInfo;
        public FightTip FightTip;
        public TableAddPower TableAddPower;
        public TableOverTimeInfo TableOverTimeInfo;
        public TableBoardstateInfo TableBoardstateInfo;

        /// <summary>
        /// Raw packet JSON; it is set only when a caller passes jObject.
        /// </summary>
        public JObject JObject;
        public string TM;
        /// <summary>
        /// Shared instance reused by every Trigger call and filled in place right before it is
        /// sent.
        /// </summary>
        static GameEvent _event;

        /// <summary>
        /// Parameter order differs from field order, and callers rely on position. tablePosState is
        /// the 21st argument, so a call that sends only it passes the type, QuitRoomType.Null and
        /// 18 nulls before it. userResetInfo is the 24th argument and tableBoardstateInfo the 29th.
        /// Inserting or reordering parameters silently shifts every existing positional call.
        /// </summary>
        public static void Trigger(GameEventType type = GameEventType.RecordSendPacket,
        QuitRoomType quitRoomType = QuitRoomType.Null,
        UserReady userReady = null,
        UserSelectCard userSelectCard = null,
        UserUnselectCard userUnselectCard = null,
        UserReleaseSkill userReleaseSkill = null,
        UserCancelSelect userCancelSelect = null,
        TableInit tableInit = null,
        TableCardInfo tableCardInfo = null,
        TableCardInfoPause tableCardInfoPause = null,
        TableBuff tableBuff = null,
        TableSkillProgres tableSkillProgres = null,
        TableSkillRelease tableSkillRelease = null,
        TableSkillBreak tableSkillBreak = null,
        TableCancelSelect tableCancelSelect = null,
        TableSelectCard tableSelectCard = null,
        TableUnselectCard tableUnselectCard = null,
        TableFight tableFight = null,
        TableResult tableResult = null,
        TableHit tableHit = null,
        TablePosState tablePosState = null,
        TableFrozen tableFrozen = null,
        TableSkillWaittingRelease tableSkillWaittingRelease = null,
        UserResetInfo userResetInfo = null,
        FightTip fightTip = null,
        TableOverTimeInfo tableOverTimeInfo = null,
        TableAddPower tableAddPower = null,
        JObject jObject = null,
        TableBoardstateInfo tableBoardstateInfo = null,
        string tm = null)
        {
            _event.Type = type;
            _event.QuitRoomType = quitRoomType;
            
            _event.UserReady = userReady;
            _event.UserSelectCard = userSelectCard;
            _event.UserUnselectCard = userUnselectCard;
            _event.UserCancelSelect = userCancelSelect;
            _event.UserReleaseSkill = userReleaseSkill;

            _event.TableFight = tableFight;
            _event.TableResult = tableResult;
            _event.TableInit = tableInit;
            _event.TableCardInfo = tableCardInfo;
            _event.TableCardInfoPause = tableCardInfoPause;
            _event.TableAddPower = tableAddPower;//增加Power量表資訊
            _event.TableBuff = tableBuff;
            _event.TableSkillProgres = tableSkillProgres;
            _event.TableSkillRelease = tableSkillRelease;
            _event.TableSkillBreak = tableSkillBreak;
            _event.TableCancelSelect = tableCancelSelect;
            _event.TableSelectCard = tableSelectCard;
            _event.TableUnselectCard = tableUnselectCard;
            _event.TableBoardstateInfo = tableBoardstateInfo;
            _event.TableOverTimeInfo = tableOverTimeInfo;
            _event.TableHit = tableHit;
            _event.TablePosState = tablePosState;
            _event.TableFrozen = tableFrozen;
            _event.TableSkillWaittingRelease = tableSkillWaittingRelease;//技能等待發出
            _event.UserResetInfo = userResetInfo;
            _event.FightTip = fightTip;
            _event.JObject = jObject;
            _event.TM = tm;

            // Sent only after all fields are assigned, so receivers never see a half-updated
            // event.
            Utility.Event.EventMGR.SendNotify(_event);
        }
    }
}
