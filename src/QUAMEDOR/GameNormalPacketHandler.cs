/*
 * Routes match packets to their handlers. Initialize maps each server message key to a handler and
 * subscribes to PacketHandlerEvent. OnEventTrigger looks up the event's TM key and passes its JSON
 * data to the matching handler, ignoring null or unknown keys. Plain table pushes go through
 * TablePushComment, which deserializes the data to T and calls a GameEvent trigger. Hit,
 * position-state, give-up and emoji packets have their own handlers. OnDestroyEvent unsubscribes.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Utility;
using Utility.Event;

namespace QUAMEDOR
{
    /// <summary>
    /// 對戰模組的封包處理器註冊表（同 BaseServicePacketHandler）；由 GameNormalMGR 登記
    /// </summary>
    public class GameNormalPacketHandler : IGameService, IInitializable, IDestroyable, IEventListener<PacketHandlerEvent>
    {
        private readonly Dictionary<string, IPacketHandler> handlers = new Dictionary<string, IPacketHandler>();

        public void Initialize(InitializeArgs args)
        {
            Register(GameNormalS2CEvent.UserReady, new UserReadyComment());
            Register(GameNormalS2CEvent.UserSelectCard, new UserSelectCardComment());
            Register(GameNormalS2CEvent.UserUnselectCard, new UserUnselectCardComment());
            Register(GameNormalS2CEvent.UserReleaseSkill, new UserReleaseSkillComment());
            Register(GameNormalS2CEvent.UserReset, new UserResetComment());
            Register(GameNormalS2CEvent.UserGiveup, new UserGiveupComment());
            Register(GameNormalS2CEvent.UserEmoji, new UserEmojiComment());
            Register(GameNormalS2CEvent.TableHit, new TableHitComment());
            Register(GameNormalS2CEvent.TablePosState, new TablePosStateComment());
            // Each lambda sends the deserialized push under the matching GameEvent type and named
            // argument.
            Register(GameNormalS2CEvent.TableSkillRelease, new TablePushComment<TableSkillRelease>(p => GameEvent.Trigger(GameEventType.TableSkillRelease, tableSkillRelease: p)));
            Register(GameNormalS2CEvent.TableSkillBreak, new TablePushComment<TableSkillBreak>(p => GameEvent.Trigger(GameEventType.TableSkillBreak, tableSkillBreak: p)));
            Register(GameNormalS2CEvent.TableAddPower, new TablePushComment<TableAddPower>(p => GameEvent.Trigger(GameEventType.TableAddPower, tableAddPower: p)));
            Register(GameNormalS2CEvent.TableCardInfo, new TablePushComment<TableCardInfo>(p => GameEvent.Trigger(GameEventType.TableCardInfo, tableCardInfo: p)));
            Register(GameNormalS2CEvent.TableSelectCard, new TablePushComment<TableSelectCard>(p => GameEvent.Trigger(GameEventType.TableSelectCard, tableSelectCard: p)));
            Register(GameNormalS2CEvent.TableUnselectCard, new TablePushComment<TableUnselectCard>(p => GameEvent.Trigger(GameEventType.TableUnselectCard, tableUnselectCard: p)));
            Register(GameNormalS2CEvent.TableCancelSelect, new TablePushComment<TableCancelSelect>(p => GameEvent.Trigger(GameEventType.TableCancelSelect, tableCancelSelect: p)));
            // Subscribing last means every handler is registered before this listener receives
            // packets.
            EventMGR.Subscribe<PacketHandlerEvent>(this);
        }

        public void OnDestroyEvent()
        {
            EventMGR.UnSubscribe<PacketHandlerEvent>(this);
        }

        public void OnEventTrigger(PacketHandlerEvent events)
        {
            if (events.TM != null && handlers.TryGetValue(events.TM, out IPacketHandler handler))
            {
                handler.Process(events.Data);
            }
        }

        public void Register(string key, IPacketHandler handler)
        {
            // The indexer replaces any handler already stored under the key, so the last
            // registration wins.
            handlers[key] = handler;
        }
    }

    /// <summary>
    /// 只轉交內容的桌面推送（技能釋放、技能中斷、加能量、卡池）：解析成 T 後送出對應的 GameEvent
    /// </summary>
    public class TablePushComment<T> : IPacketHandler
    {
        private readonly Action<T> _trigger;

        public TablePushComment(Action<T> trigger)
        {
            _trigger = trigger;
        }

        public void Process(JObject data)
        {
            // Newtonsoft's ToObject maps the JSON onto T; fields absent from the data keep their
            // defaults.
            _trigger(data.ToObject<T>());
        }
    }

    /// <summary>
    /// table|hit 命中推送
    /// </summary>
    public class TableHitComment : IPacketHandler
    {
        public void Process(JObject data)
        {
            GameEvent.Trigger(GameEventType.TableHit, tableHit: data.ToObject<TableHit>());
        }
    }

    /// <summary>
    /// table|posState 位置狀態推送：Reset 套用中先保留，套用後依序推送
    /// </summary>
    public class TablePosStateComment : IPacketHandler
    {
        public void Process(JObject data)
        {
            var info = data.ToObject<TablePosState>();
            // While UserResetComment holds the state during a reset, nothing is sent here;
            // otherwise the event goes out at once.
            if (!UserResetComment.TryHoldPosState(info))
            {
                GameEvent.Trigger(GameEventType.TablePosState, tablePosState: info);
            }
        }
    }

    /// <summary>
    /// user|giveup 投降回覆
    /// </summary>
    public class UserGiveupComment : IPacketHandler
    {
        public void Process(JObject data)
        {
            // Success needs e equal to 0 and an ErrString that is missing or empty. For example, e
            // = 0 with ErrString "busy" counts as failed.
            bool ok = data.Value<int>("e") == 0 && (data.Value<string>("ErrString") ?? "") == "";
            // Both outcomes pass the raw JSON, so listeners read any details from it.
            GameEvent.Trigger(ok ? GameEventType.UserGiveup : GameEventType.UserGiveupFailed, jObject: data);
        }
    }

    /// <summary>
    /// user|emoji 表情回覆；s 為送出時的 key
    /// </summary>
    public class UserEmojiComment : IPacketHandler
    {
        public void Process(JObject data)
        {
            bool ok = data.Value<int>("e") == 0 && (data.Value<string>("ErrString") ?? "") == "";
            // This uses the same success rule as give-up; the raw data, including the s key, goes
            // to listeners.
            GameEvent.Trigger(ok ? GameEventType.UserEmoji : GameEventType.UserEmojiFailed, jObject: data);
        }
    }
}
