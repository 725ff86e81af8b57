/*
 * Enemy side of the card pool screen: the pool account is the enemy player's, and every animation
 * hook forwards to the enemy card animator with TargetPool's game object as the slot container.
 */
using System.Collections.Generic;
using QUAMEDOR;
using Utility;

namespace GameNormal
{
    /// <summary>
    /// 敵方卡池畫面：格位（targetCardPool）與卡片建立動畫（EmenyCreateCardCharacter）
    /// </summary>
    public class CanvasEnemyCardPool : CanvasCardPool
    {
        public EmenyCreateCardCharacter CreateCard;

        protected override string Account => GameData.Inst.EnemyPlayerData.Account;

        protected override void Settle()
        {
            CreateCard.FinishInPlaceCardAni(Cards, TargetPool.gameObject);
        }

        protected override void Abort()
        {
            CreateCard.ResetCardList();
        }

        protected override void Create(List<CardInfo> cards)
        {
            // Reset snapshots pass an empty list as the original, unlike DropIn, which passes the
            // previous pool.
            CreateCard.CreateNormalCardAni(cards, new List<CardInfo>(), TargetPool.gameObject);
        }

        protected override void DropIn(List<CardInfo> cards, List<CardInfo> original)
        {
            CreateCard.PlayCreateCardAni(cards, original, TargetPool.gameObject);
        }

        protected override void Sort(TableSelectCard info)
        {
            CreateCard.SortCardPool(info.MoveCardList, info.isMoveCardList, info.CardList, TargetPool.gameObject);
        }
    }
}
