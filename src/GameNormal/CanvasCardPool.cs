/*
 * Shared base for one side's card pool screen. It listens to GameEvent, keeps that side's card
 * list in Cards, and calls abstract animation hooks that subclasses map onto their card animators.
 * Table init, room quit and user reset clear the pool for any account, while card info and select
 * events change it only when their account matches Account. Before Cards is replaced, Settle runs
 * so any in-place animation finishes against the list it was started with.
 */
using System.Collections.Generic;
using QUAMEDOR;
using Utility;
using Utility.Event;

namespace GameNormal
{
    /// <summary>
    /// 卡池畫面基底：聽桌面的卡池推送，以該方的卡片動畫更新格位（TargetPool）。
    /// table|cardInfo 新卡落入空格；選卡、取消選卡、取消選取時重排；Reset 快照的卡原地出現；
    /// 開桌、Reset、離開房間時中止動畫並清空卡池
    /// </summary>
    public abstract class CanvasCardPool : BaseUIController, IEventListener<GameEvent>
    {
        public TargetCardPoolCharacter TargetPool;

        /// <summary>
        /// 目前的卡池（16 格，空格為 null）
        /// </summary>
        protected List<CardInfo> Cards = new List<CardInfo>();

        /// <summary>
        /// 本卡池那一方的帳號
        /// </summary>
        protected abstract string Account { get; }

        /// <summary>
        /// 原地播放中的卡直接落定
        /// </summary>
        protected abstract void Settle();

        /// <summary>
        /// 中止所有卡片動畫
        /// </summary>
        protected abstract void Abort();

        /// <summary>
        /// 卡片在格位上放大出現
        /// </summary>
        protected abstract void Create(List<CardInfo> cards);

        /// <summary>
        /// original 沒有卡的格位由上方落入新卡
        /// </summary>
        protected abstract void DropIn(List<CardInfo> cards, List<CardInfo> original);

        /// <summary>
        /// 移動的卡自原格位落到新格位
        /// </summary>
        protected abstract void Sort(TableSelectCard info);

        protected override void RegisterEvent()
        {
            EventMGR.Subscribe<GameEvent>(this);
        }

        protected override void UnregisterEvent()
        {
            EventMGR.UnSubscribe<GameEvent>(this);
        }

        public void OnEventTrigger(GameEvent events)
        {
            switch (events.Type)
            {
                case GameEventType.TableInit:
                case GameEventType.QuitRoom:
                    Clear();
                    break;
                case GameEventType.UserReset:
                    Clear();
                    // The reset snapshot holds every side's hand; only the hand for Account is
                    // rebuilt, and with no snapshot the pool stays empty.
                    var hand = events.UserResetInfo.TableCardInfoPause?.CardInfos.Find(info => info.Account == Account);
                    if (hand != null)
                    {
                        Cards = hand.CardList;
                        Create(Cards);
                    }
                    break;
                case GameEventType.TableCardInfo:
                    if (events.TableCardInfo.Account == Account)
                    {
                        Settle();
                        // The previous list is kept so DropIn can tell which slots were empty
                        // before and drop new cards only into them.
                        var original = Cards;
                        Cards = events.TableCardInfo.CardList;
                        DropIn(Cards, original);
                    }
                    break;
                case GameEventType.TableSelectCard:
                    Reorder(events.TableSelectCard);
                    break;
                case GameEventType.TableUnselectCard:
                    Reorder(events.TableUnselectCard);
                    break;
                case GameEventType.TableCancelSelect:
                    Reorder(events.TableCancelSelect);
                    break;
            }
        }

        /// <summary>
        /// Shared by the select, unselect and cancel events, which all carry the new card list and
        /// the moved slot indexes.
        /// </summary>
        private void Reorder(TableSelectCard info)
        {
            if (info.Account != Account) return;
            Settle();
            Cards = info.CardList;
            // 卡已離開、或將有卡落入的格位先關掉，落定時再開
            for (int i = 0; i < TargetPool.transform.childCount; i++)
            {
                // Slots past the end of the new list count as empty too, so a shorter list still
                // closes its trailing slots.
                if (i >= Cards.Count || Cards[i] == null || info.MoveCardList.Contains(i))
                {
                    TargetPool.CloseOneCard(i);
                }
            }
            Sort(info);
        }

        private void Clear()
        {
            Abort();
            Cards = new List<CardInfo>();
            // Every child slot of TargetPool is closed, not only those holding cards.
            for (int i = 0; i < TargetPool.transform.childCount; i++)
            {
                TargetPool.CloseOneCard(i);
            }
        }
    }
}
