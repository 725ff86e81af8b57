/*
 * User side of the card pool screen, using the user player's account. Besides forwarding the
 * animation hooks to the user card animator, it drives the selection layer and tracks the selected
 * slot.
 */
using System.Collections.Generic;
using QUAMEDOR;
using Utility;

namespace GameNormal
{
    /// <summary>
    /// 我方卡池畫面：格位（targetCardPool）、選卡層與卡片建立動畫（UserCreateCardCharacter）
    /// </summary>
    public class CanvasUserCardPool : CanvasCardPool
    {
        public UserCreateCardCharacter CreateCard;
        public SelectCardCharacter SelectCard;

        /// <summary>
        /// 目前選取的格位（-1 為未選）
        /// </summary>
        public int SelectedIndex { get; private set; } = -1;

        protected override string Account => GameData.Inst.UserPlayerData.Account;

        /// <summary>
        /// 以 index 格的屬性標示同色卡；isSelect 時同時記為選取的格位
        /// </summary>
        public void SetSameCardColor(int index, bool isSelect)
        {
            // Same-color marking happens on every call, while SelectedIndex changes only when
            // isSelect is true and otherwise keeps its last value.
            TargetPool.SetSameCardColor(index);
            if (isSelect)
            {
                SelectedIndex = index;
            }
        }

        protected override void Settle()
        {
            CreateCard.FinishInPlaceCardAni(Cards, TargetPool.gameObject);
        }

        protected override void Abort()
        {
            CreateCard.ResetCardList();
            SelectCard.OpenSelectStatus(null);
        }

        protected override void Create(List<CardInfo> cards)
        {
            CreateCard.CreateNormalCardAni(cards, new List<CardInfo>(), TargetPool.gameObject);
        }

        protected override void DropIn(List<CardInfo> cards, List<CardInfo> original)
        {
            CreateCard.PlayCreateCardAni(cards, original, TargetPool.gameObject);
        }

        protected override void Sort(TableSelectCard info)
        {
            // 重排不更新選卡層：落定後依目前卡池開放選取
            CreateCard.SortCardPool(info.MoveCardList, info.isMoveCardList, info.CardList, TargetPool.gameObject,
                () => SelectCard.OpenSelectStatus(Cards));
        }
    }
}
