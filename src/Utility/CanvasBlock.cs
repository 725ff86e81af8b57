/*
 * Full-screen click blockers driven by BlockEvent. A general blocker and a transaction blocker are
 * switched on and off independently, and the canvas stays shown while either one is active.
 * Repeating a Show or Hide for the same blocker only sets the same active state again.
 */
using UnityEngine;
using Utility.Event;
using Utility.Other;

namespace Utility
{
    /// <summary>
    /// 全畫面擋點擊：一般擋（ShowBlock/HideBlock）與交易中擋（ShowTransactionBlock/HideTransactionBlock）各自開關，
    /// 兩者都關時收起畫面。
    /// </summary>
    public class CanvasBlock : BaseUIController, IEventListener<BlockEvent>
    {
        private GameObject _imgBlock;
        private GameObject _imgTransactionBlock;

        public void OnEventTrigger(BlockEvent events)
        {
            switch (events.Type)
            {
                case BlockEventType.ShowBlock:
                    SetBlock(_imgBlock, true);
                    break;
                case BlockEventType.HideBlock:
                    SetBlock(_imgBlock, false);
                    break;
                case BlockEventType.ShowTransactionBlock:
                    SetBlock(_imgTransactionBlock, true);
                    break;
                case BlockEventType.HideTransactionBlock:
                    SetBlock(_imgTransactionBlock, false);
                    break;
            }
        }

        /// <summary>
        /// Both images are re-checked after each change, so hiding one never hides the canvas while
        /// the other is still up. For example, ShowBlock, ShowTransactionBlock, HideBlock leaves
        /// the canvas visible until HideTransactionBlock.
        /// </summary>
        private void SetBlock(GameObject block, bool active)
        {
            block.SetActive(active);
            if (_imgBlock.activeSelf || _imgTransactionBlock.activeSelf)
                ShowCanvas();
            else
                HideCanvas();
        }

        protected override void InitializeUI()
        {
            base.InitializeUI();
            _imgBlock = Utilities.Select(RootTransformCache, transform, "img_Block");
            _imgTransactionBlock = Utilities.Select(RootTransformCache, transform, "img_TransactionBlock");
        }

        protected override void RegisterEvent()
        {
            base.RegisterEvent();
            EventMGR.Subscribe<BlockEvent>(this);
        }

        protected override void UnregisterEvent()
        {
            base.UnregisterEvent();
            EventMGR.UnSubscribe<BlockEvent>(this);
        }

        protected override void InitializeData()
        {
            base.InitializeData();
            // Both blockers start off to match the hidden canvas, since SetBlock derives
            // visibility from their active states.
            _imgBlock.SetActive(false);
            _imgTransactionBlock.SetActive(false);
            HideCanvas();
        }
    }

    public struct BlockEvent
    {
        public BlockEventType Type;

        /// <summary>
        /// One static instance is reused for every Trigger, which overwrites Type before sending,
        /// so each notification carries only the latest Type.
        /// </summary>
        private static BlockEvent s_event;

        public static void Trigger(BlockEventType type)
        {
            s_event.Type = type;
            EventMGR.SendNotify(s_event);
        }
    }

    public enum BlockEventType
    {
        ShowBlock,
        HideBlock,
        ShowTransactionBlock,
        HideTransactionBlock,
    }
}
