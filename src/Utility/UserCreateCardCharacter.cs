/*
 * Animates cards into a grid of target slots and hands each finished card's data to the
 * TargetCardPoolCharacter slot it lands in. Start caches the card object pool, the animation
 * container, the selection view and the slot positions, which every later call indexes by slot
 * number. Cards are either scaled in place (ChangeNormalCardAni, CreateNormalCardAni), dropped
 * from a fixed height with an overshoot and rebound (PlayCreateCardAni), or moved to new slots by
 * SortCardPool, which first lets ContinueDroppingCards resume cards still falling from the physics
 * saved in _dropStateMap. On completion each card goes back to the pool, its slot is filled
 * through SetOpenCard, and the card that finishes while its per-call open list holds one entry
 * runs the callback. The calls share _currentCardList, the open lists, the play flags and the grey
 * state, so a newer call changes what earlier pending completions see.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DG.Tweening;
using UnityEngine;
using GameNormal;
using Utility.Other;
using Utility.Singleton;
using Cysharp.Threading.Tasks;

namespace Utility
{
    /// <summary>
    /// 卡片建立與掉落動畫角色
    /// </summary>
    public class UserCreateCardCharacter : CharacterModule
    {
        /// <summary>
        /// 卡片掉落動畫容器
        /// </summary>
        private GameObject _cardAniActiveList;

        /// <summary>
        /// 選取卡片容器
        /// </summary>
        private GameObject _selectCardPool;

        /// <summary>
        /// 選取卡片腳色
        /// </summary>
        private SelectCardCharacter _selectCardCharacter;

        /// <summary>
        /// 目標卡片容器
        /// </summary>
        private GameObject _targetCardPool;
        /// <summary>
        /// 讀取卡片緩存
        /// </summary>
        protected readonly Dictionary<string, GameObject> RootTransformCache = new Dictionary<string, GameObject>();

        /// <summary>
        /// 上升-回彈 時間
        /// </summary>
        private float ReboundTime = 0.15f;

        /// <summary>
        /// 掉落卡片時間
        /// </summary>
        public float DropTime;

        /// <summary>
        /// 掉落卡片移動量
        /// </summary>
        public float DropMoveCount;

        /// <summary>
        /// 選中隨機回歸卡片的掉落時間
        /// </summary>
        private float selectDropTime = 0.5f;

        /// <summary>
        /// 掉落時高於指定位置的高度
        /// </summary>
        private float exceedY = 60f;

        /// <summary>
        /// 角色掉落prefab
        /// </summary>
        public GameObject CardItem;

        /// <summary>
        /// 角色掉落父物件
        /// </summary>
        public Transform ItemSpawnTarget;

        /// <summary>
        /// 目前整個卡片容器內容
        /// </summary>
        private List<CardInfo> _currentCardList = new List<CardInfo>();

        /// <summary>
        /// 卡片掉落位置清單
        /// </summary>
        private List<Vector3> _targetPoolCardPosList = new List<Vector3>();

        private Boolean isPlayCreateCard; // 播放創建新卡片動畫
        private Boolean isPlaySkillCreateCard; // 播放技能替換卡牌動畫
        private Boolean isPlaySortCard; // 播放卡片重置動畫
        /// <summary>
        /// Read by the sort sequence's completion handler: once ResetCardList sets it, a sort
        /// completion that still fires returns before filling slots or running callbacks. Every
        /// entry point that starts new animations clears it again.
        /// </summary>
        private Boolean isResetCardList; // 卡片容器重新整理
        /// <summary>
        /// Y座標
        /// </summary>
        private float _startPosY = 760f;
        /// <summary>
        /// 掉落中卡片ObjectPool
        /// </summary>
        private ObjectPool<CardActor> _cardItemPool;
        /// <summary>
        /// 掉落至目標後的選中狀態專用卡片
        /// </summary>
        private List<int> _openCardList = new List<int>();

        /// <summary>
        /// 中獎狀態：掉落卡強制變灰
        /// </summary>
        private bool _isDebuffGrey;

        private CancellationTokenSource cts = new CancellationTokenSource();

        /// <summary>
        /// 掉落中卡片的可續接物理狀態
        /// 以卡片 Transform 為 key，讓中斷重排可直接取回目前掉落力學
        /// </summary>
        private readonly Dictionary<Transform, DropState> _dropStateMap = new Dictionary<Transform, DropState>();

        /// <summary>
        /// 記錄掉落中卡片的可續接物理狀態。
        /// </summary>
        private class DropState
        {
            /// <summary>目前播放中的 tween</summary>
            public Tween Tween;

            /// <summary>目前 tween 開始前已經過的時間</summary>
            public float TweenOffset;

            /// <summary>掉落段的移動距離（單位）</summary>
            public float FallDistance;

            /// <summary>掉落動畫原始時長（秒）</summary>
            public float FallTime;

            /// <summary>回彈動畫原始時長（秒）</summary>
            public float ReboundTime;

            /// <summary>原始掉落時間（續接後不變）</summary>
            public float BaseFallTime;

            /// <summary>原始掉落平均速度（單位/秒，續接後不變）</summary>
            public float BaseAvgSpeed;

            /// <summary>
            /// Passed to SetUpdate when a drop is resumed. Drops begun by PlayCreateCardAni record
            /// false, while SetSortCard records true unless it is continuing a card, in which case
            /// it keeps the value it was handed.
            /// </summary>
            public bool IgnoreTimeScale;
        }

        /// <summary>
        /// 掉落中卡片的續接結果：計算後的瞬時速度 + 是否進入回彈
        /// </summary>
        private class DropContinue
        {
            /// <summary>中斷時的瞬時速度（單位/秒）</summary>
            public float Speed;

            /// <summary>是否處於回彈區間</summary>
            public bool IsRebounding;

            /// <summary>是否為相同目標（回彈中+相同目標不重置動畫）</summary>
            public bool IsSameTarget;

            /// <summary>回彈剩餘時間（用於相同目標不重置動畫）</summary>
            public float ReboundRemainTime;

            /// <summary>原始回彈時長</summary>
            public float ReboundTime;

            /// <summary>原始掉落時間</summary>
            public float BaseFallTime;

            /// <summary>原始掉落平均速度</summary>
            public float BaseAvgSpeed;

            /// <summary>
            /// Copied from the interrupted card's DropState so the resumed sequence keeps the same
            /// time-scale handling.
            /// </summary>
            public bool IgnoreTimeScale;
        }

        /// <summary>
        /// 初始化角色資訊內容
        /// </summary>
        protected override void Start()
        {
            // Pooled cards fall back to this object as their spawn parent when none is assigned.
            if (ItemSpawnTarget == null)
            {
                ItemSpawnTarget = this.transform;
            }
            // Builds the CardActor pool from the CardItem prefab, with ItemSpawnTarget passed as
            // its parent transform.
            _cardItemPool = new ObjectPool<CardActor>(CardItem, 20, false, ItemSpawnTarget);
            // The animation container is looked up under this object, while the selection and
            // target pool objects are looked up under its parent, so the prefab layout must keep
            // them as siblings.
            _cardAniActiveList = Utilities.Select(RootTransformCache, this.transform, "cardCreateAni");
            _selectCardPool = Utilities.Select(RootTransformCache, this.transform.parent, "selectCard");
            // Null when no selection container is found; the completion handlers call
            // OpenSelectStatus on this without a check.
            _selectCardCharacter = _selectCardPool != null ? _selectCardPool.GetComponent<SelectCardCharacter>() : null;
            _targetCardPool = Utilities.Select(RootTransformCache, this.transform.parent, "targetCardPool");

            _targetPoolCardPosList = new List<Vector3>();
            // Entry i is the local position of slot i. Every animation indexes this list by card
            // slot, so cardList must not hold more entries than targetCardPool has children, and
            // PlayCreateCardAni needs at least four.
            for (int i = 0; i < _targetCardPool.transform.childCount; i++)
            {
                _targetPoolCardPosList.Add(_targetCardPool.transform.GetChild(i).localPosition);
            }
        }

        #region 創建卡片和重排卡片動畫
        /// <summary>
        /// 替換卡片掉落動畫
        /// </summary>
        /// <param name="cardList">所有卡片</param>
        /// <param name="TargetPool">目標池</param>
        /// <param name="changeCardIdxList">是否為替換卡牌</param>
        /// <param name="callback">動畫播放結束後呼叫的function</param>
        public void ChangeNormalCardAni(List<CardInfo> cardList, GameObject TargetPool, List<int> changeCardIdxList, Action callback = null)
        {
            // Fetched once per call and captured by every completion closure below.
            TargetCardPoolCharacter targetPool = TargetPool.GetComponent<TargetCardPoolCharacter>();
            // Stored by reference; completion handlers read this field when they fire, so a later
            // call that replaces it changes which card they open.
            _currentCardList = cardList;
            isResetCardList = false;
            isPlaySkillCreateCard = true;
            List<int> openCardList = new List<int>();
            // Nothing changed: finishes at once through the callback without spawning cards.
            if (changeCardIdxList.Count == 0)
            {
                if (callback != null)
                {
                    isPlaySkillCreateCard = false;
                    callback();
                    return;
                }
            }
            else
            {
                for (int i = 0; i < cardList.Count; i++)
                {
                    // Only non-null cards whose slot is listed are animated; Contains scans the
                    // change list for each slot.
                    if (cardList[i] != null && changeCardIdxList.Count > 0 && changeCardIdxList.Contains(i))
                    {
                        // The slot is closed so the animated card stands in for it until its scale
                        // animation completes and SetOpenCard reopens it.
                        targetPool.CloseOneCard(i);
                        GameObject cardItem = GetObject();
                        CardActor actor = cardItem.GetComponent<CardActor>();
                        CharacterScale scale =
                            cardItem.GetComponent<CharacterScale>();
                        cardItem.transform.SetParent(_cardAniActiveList.transform);
                        // Placed exactly on the slot, so this path only scales in place and never
                        // drops.
                        cardItem.transform.localPosition = _targetPoolCardPosList[i];
                        actor.isSelf = true;
                        actor.CardInfoData = cardList[i];
                        actor.SetCardAttributes(cardList[i], false, false);
                        actor.index = i;
                        // 卡池重排為中獎狀態時，掉落卡也應跟褪回 Normal（與 FinishInPlaceCardAni 原地分支一致）
                        if (_isDebuffGrey || (cardList[i] != null && !cardList[i].IsNormal))
                        {
                            actor.SetGrayColor(true);
                            actor.ClearCanUseHint();
                        }
                        else if (GameData.Inst.SelectCardIndex > -1)
                        {
                            // With a card selected, a card stays in colour and shows the can-use
                            // hint only if its AttributesType equals the one reported for the
                            // selected index; every other card is greyed with the hint cleared.
                            if (targetPool.GetSameCardAttributesType(GameData.Inst.SelectCardIndex) == cardList[i].AttributesType)
                            {
                                actor.SetGrayColor(false);
                                actor.ShowCanUseHint();
                            }
                            else
                            {
                                actor.SetGrayColor(true);
                                actor.ClearCanUseHint();
                            }
                        }
                        else
                        {
                            actor.SetGrayColor(false);
                            actor.ClearCanUseHint();
                        }

                        // Each card that starts scaling is counted in openCardList; the count is
                        // what lets the completion handlers know which one finishes last.
                        if (_currentCardList[i] != null)
                        {
                            actor.DoScale();
                            openCardList.Add(i);
                        }
                        else
                        {
                            cardItem.transform.localScale = new Vector3(0, 0, 0);
                        }

                        // A per-iteration copy so every listener refers to its own slot rather
                        // than the loop variable.
                        int openIndex = i;
                        if (scale != null)
                        {
                            // OnScaleComplete returns the card to the pool first, then the slot is
                            // filled from the current list, so the grid shows the real card once
                            // the animated one is gone.
                            scale.OnComplete.AddListener((character) =>
                            {
                                OnScaleComplete(character);
                                int index = openIndex;
                                if (_currentCardList[index] != null)
                                {
                                    SetOpenCard(index, targetPool, actor.CardInfoData);
                                }

                                // The finisher that still sees one entry is the last. With slots
                                // 2, 5 and 7 scaling, completions see counts 3, 2 and 1, and only
                                // the third opens the selection and runs the callback.
                                if (openCardList.Count == 1)
                                {
                                    isPlaySkillCreateCard = false;
                                    _selectCardCharacter.OpenSelectStatus(cardList);
                                    if (callback != null)
                                    {
                                        callback();
                                        if (GameData.Inst.SelectCardIndex > -1)
                                        {
                                            // After the callback, the selected-card colouring is
                                            // applied again to both the target pool and the user
                                            // card pool.
                                            targetPool.ResetCardColor();
                                            MonoSingleton<GameNormalServiceLocator>.Inst.GetService<CanvasUserCardPool>().SetSameCardColor(GameData.Inst.SelectCardIndex, false);
                                        }
                                    }
                                }
                                // Removal happens after the count check, so the last finisher sees
                                // 1 and not 0.
                                openCardList.Remove(index);
                            });
                        }
                    }
                }
                // 沒有卡片放大時不會有完成回呼，直接結束
                if (openCardList.Count == 0)
                {
                    isPlaySkillCreateCard = false;
                    callback?.Invoke();
                }
            }
        }

        /// <summary>
        /// 創建卡片掉落動畫
        /// </summary>
        /// <param name="cardList">所有卡片</param>
        /// <param name="TargetPool">目標池</param>
        /// <param name="callback">動畫播放結束後呼叫的function</param>
        public void CreateNormalCardAni(List<CardInfo> cardList, List<CardInfo> originalList, GameObject TargetPool, Action callback = null)
        {
            TargetCardPoolCharacter targetPool = TargetPool.GetComponent<TargetCardPoolCharacter>();
            _currentCardList = cardList;
            isPlaySkillCreateCard = true;
            isResetCardList = false;
            List<int> openCardList = new List<int>();
            // Compares element by element with the default equality comparer; an unchanged list
            // ends at once without any animation.
            var isSame = cardList.SequenceEqual(originalList);
            if (isSame)
            {
                if (callback != null)
                {
                    isPlaySkillCreateCard = false;
                    callback();
                    return;
                }
            }
            else
            {
                for (int i = 0; i < cardList.Count; i++)
                {
                    if (cardList[i] == null)
                        continue;
                    // A slot animates only when it is new. An empty originalList makes every
                    // non-null card new; otherwise, when originalList is not empty it must be at
                    // least as long as cardList. With original [A, null, C] and new [A, B, C],
                    // only slot 1 animates.
                    if ((originalList.Count != 0 && originalList[i] == null) || originalList.Count == 0)
                    {
                        // Unlike ChangeNormalCardAni, the target slot is not closed first, because
                        // these slots held no card.
                        GameObject cardItem = GetObject();
                        CardActor actor = cardItem.GetComponent<CardActor>();
                        CharacterScale scale =
                            cardItem.GetComponent<CharacterScale>();
                        cardItem.transform.SetParent(_cardAniActiveList.transform);
                        cardItem.transform.localPosition = _targetPoolCardPosList[i];
                        actor.isSelf = true;
                        actor.CardInfoData = cardList[i];
                        actor.SetCardAttributes(cardList[i], false, false);
                        actor.index = i;
                        // 卡池重排為中獎狀態時，掉落卡也應跟褪回 Normal（與 FinishInPlaceCardAni 原地分支一致）
                        if (_isDebuffGrey || (cardList[i] != null && !cardList[i].IsNormal))
                        {
                            actor.SetGrayColor(true);
                            actor.ClearCanUseHint();
                        }
                        else if (GameData.Inst.SelectCardIndex > -1)
                        {
                            if (targetPool.GetSameCardAttributesType(GameData.Inst.SelectCardIndex) == cardList[i].AttributesType)
                            {
                                actor.SetGrayColor(false);
                                actor.ShowCanUseHint();
                            }
                            else
                            {
                                actor.SetGrayColor(true);
                                actor.ClearCanUseHint();
                            }
                        }
                        else
                        {
                            actor.SetGrayColor(false);
                            actor.ClearCanUseHint();
                        }

                        if (_currentCardList[i] != null)
                        {
                            actor.DoScale();
                            openCardList.Add(i);
                        }
                        else
                        {
                            cardItem.transform.localScale = new Vector3(0, 0, 0);
                        }

                        int openIndex = i;
                        if (scale != null)
                        {
                            // Same finishing scheme as ChangeNormalCardAni: return the card to the
                            // pool, fill the slot, and let the last finisher open the selection
                            // and run the callback.
                            scale.OnComplete.AddListener((character) =>
                            {
                                OnScaleComplete(character);
                                int index = openIndex;
                                if (_currentCardList[index] != null)
                                {
                                    SetOpenCard(index, targetPool, actor.CardInfoData);
                                }

                                // Last finisher detection; the count is read before this card's
                                // own index is removed below.
                                if (openCardList.Count == 1)
                                {
                                    isPlaySkillCreateCard = false;
                                    _selectCardCharacter.OpenSelectStatus(cardList);
                                    if (callback != null)
                                    {
                                        callback();
                                        if (GameData.Inst.SelectCardIndex > -1)
                                        {
                                            targetPool.ResetCardColor();
                                            MonoSingleton<GameNormalServiceLocator>.Inst.GetService<CanvasUserCardPool>().SetSameCardColor(GameData.Inst.SelectCardIndex, false);
                                        }
                                    }
                                }
                                openCardList.Remove(index);
                            });
                        }
                    }
                }
                // 沒有卡片放大時不會有完成回呼，直接結束
                if (openCardList.Count == 0)
                {
                    isPlaySkillCreateCard = false;
                    callback?.Invoke();
                }
            }
        }

        /// <summary>
        /// 播放重排卡片掉落動畫
        /// </summary>
        /// <param name="cardList">卡片清單</param>
        /// <param name="TargetPool">目標卡片位置</param>
        /// <param name="callback">動畫播放結束後呼叫的function</param>
        public void PlayCreateCardAni(List<CardInfo> cardList, List<CardInfo> originalList, GameObject TargetPool,
            Action callback = null)
        {
            TargetCardPoolCharacter targetPool = TargetPool.GetComponent<TargetCardPoolCharacter>();
            _currentCardList = cardList;
            isResetCardList = false;
            List<int> openCardList = new List<int>();
            // An unchanged list ends without dropping anything, provided a callback was given.
            var isSame = cardList.SequenceEqual(originalList);
            isPlayCreateCard = true;
            if (isSame)
            {
                if (callback != null)
                {
                    isPlayCreateCard = false;
                    callback();
                    return;
                }
            }
            else
            {
                cts = new CancellationTokenSource();
                for (int i = 0; i < cardList.Count; i++)
                {
                    // Copy of the slot number used by the new-slot check below.
                    int index = i;
                    if (cardList[i] == null)
                        continue;

                    // Same new-slot rule as CreateNormalCardAni; only slots that were empty or
                    // absent before get a falling card.
                    if ((originalList.Count != 0 && originalList[index] == null) || originalList.Count == 0)
                    {
                        // Slots are laid out four per row, so a card starts above the first-row
                        // slot of its column. Slot 6 gives column 2, so it starts at the x of slot
                        // 2 and y 760.
                        int column = index % 4;
                        var cardItem = GetObject();
                        CardActor actor = cardItem.GetComponent<CardActor>();
                        CharacterScale scale =
                            cardItem.GetComponent<CharacterScale>();
                        // Pooled objects can arrive with tweens still bound to their transform;
                        // those are stopped before the new drop is set up.
                        DOTween.Kill(cardItem.transform);
                        cardItem.transform.SetParent(_cardAniActiveList.transform);
                        switch (column)
                        {
                            case 0:
                                cardItem.transform.localPosition = new Vector3(_targetPoolCardPosList[0].x, _startPosY,
                                    0f);
                                break;
                            case 1:
                                cardItem.transform.localPosition = new Vector3(_targetPoolCardPosList[1].x, _startPosY,
                                    0f);
                                break;
                            case 2:
                                cardItem.transform.localPosition = new Vector3(_targetPoolCardPosList[2].x, _startPosY,
                                    0f);
                                break;
                            case 3:
                                cardItem.transform.localPosition = new Vector3(_targetPoolCardPosList[3].x, _startPosY,
                                    0f);
                                break;
                        }

                        actor.isSelf = true;
                        actor.CardInfoData = cardList[i];
                        actor.SetCardAttributes(cardList[i], false, true);
                        cardItem.gameObject.SetActive(true);
                        cardItem.transform.localScale = new Vector3(1, 1, 1);
                        // Same grey rule as the scale paths, except that with a selection active a
                        // non-matching card gets ResetColor instead of grey, and no hint is
                        // changed.
                        if (_isDebuffGrey || (cardList[i] != null && !cardList[i].IsNormal))
                        {
                            actor.SetGrayColor(true);
                            actor.ClearCanUseHint();
                        }
                        else if (GameData.Inst.SelectCardIndex > -1)
                        {
                            if (targetPool.GetSameCardAttributesType(GameData.Inst.SelectCardIndex) == cardList[i].AttributesType)
                            {
                                actor.SetGrayColor(false);
                            }
                            else
                            {
                                actor.ResetColor();
                            }
                        }
                        else
                        {
                            actor.SetGrayColor(false);
                        }

                        // The configured drop duration is floored at 0.01 s so the tween has a
                        // length and BaseAvgSpeed never divides by zero.
                        float dropTime = Mathf.Max(GameData.Inst.dropDuration[0], 0.01f);
                        actor.index = i;
                        // Every dropped card is counted, so the last one to land or be cleared is
                        // the one that runs the callback.
                        openCardList.Add(i);
                        int idx = i;

                        // The card overshoots 60 units below its slot before rebounding. For a
                        // slot at y -100 it falls to -160 and then returns to -100.
                        float yEnd = _targetPoolCardPosList[idx].y - exceedY;
                        float yBack = _targetPoolCardPosList[idx].y;

                        if (_currentCardList[actor.index] != null)
                        {

                            // The physics of this drop are kept for a later resume. With a fall of
                            // 920 units and a drop time of 0.5 s, BaseAvgSpeed is 1840 units per
                            // second.
                            var dropState = new DropState
                            {
                                // 這輪完整 y 軸掉落距離 = 起始 y - 超出目標的 y
                                FallDistance = (_startPosY - yEnd),
                                FallTime = dropTime,
                                ReboundTime = Mathf.Max(ReboundTime, 0.01f),
                                BaseFallTime = dropTime,
                                BaseAvgSpeed = Mathf.Max((_startPosY - yEnd), 1) / dropTime,
                                IgnoreTimeScale = false
                            };

                            // Keyed by transform so ContinueDroppingCards can find this card among
                            // the container's children and read how far it has got.
                            _dropStateMap[cardItem.transform] = dropState;

                            // First leg, eased OutQuad down to the overshoot point; its completion
                            // chains the rebound leg.
                            dropState.Tween = cardItem.transform.DOLocalMoveY(yEnd, dropTime)
                                .SetEase(Ease.OutQuad)
                                .OnComplete(() =>
                                {
                                    try
                                    {
                                        // Checked again on landing because a newer call may have
                                        // replaced _currentCardList while the card was falling.
                                        if (_currentCardList[actor.index] != null)
                                        {
                                            // The fall is finished, so the offset becomes its full
                                            // time; adding the rebound tween's elapsed time then
                                            // gives the elapsed time across both legs.
                                            dropState.TweenOffset = dropState.FallTime;
                                            dropState.ReboundTime = Mathf.Max(ReboundTime, 0.01f);
                                            // Replacing Tween lets ContinueDroppingCards read the
                                            // leg that is playing now.
                                            dropState.Tween = cardItem.transform.DOLocalMoveY(yBack, dropState.ReboundTime)
                                                .SetEase(Ease.OutQuad)
                                                .OnComplete(() =>
                                                {
                                                    try
                                                    {
                                                        // Read before ReturnObject, which resets the actor.
                                                        var actorIndex = actor.index;
                                                        DOTween.Kill(cardItem.transform);
                                                        scale?.ResetModule();
                                                        scale?.OnComplete.RemoveAllListeners();
                                                        // ReturnObject also drops this card's DropState, so
                                                        // it is no longer picked up for resuming.
                                                        ReturnObject(cardItem.transform);

                                                        // 使用 actorIndex（原始槽）而非 idx（重建前快照），
                                                        // 避免重排後 PosID 變動造成誤關卡片
                                                        if (_currentCardList[actorIndex] != null)
                                                        {
                                                            actor.CardInfoData = _currentCardList[actorIndex];
                                                            SetOpenCard(actorIndex, targetPool, actor.CardInfoData);
                                                        }
                                                        else
                                                        {
                                                            targetPool.CloseOneCard(actorIndex);
                                                        }

                                                        // The last card to settle opens the selection with
                                                        // the list this call received, runs the callback and
                                                        // only then clears isPlayCreateCard.
                                                        if (openCardList.Count == 1)
                                                        {
                                                            _selectCardCharacter.OpenSelectStatus(cardList);
                                                            callback?.Invoke();
                                                            if (GameData.Inst.SelectCardIndex > -1)
                                                            {
                                                                targetPool.ResetCardColor();
                                                                MonoSingleton<GameNormalServiceLocator>.Inst.GetService<CanvasUserCardPool>()
                                                                    .SetSameCardColor(GameData.Inst.SelectCardIndex, false);
                                                            }

                                                            isPlayCreateCard = false;
                                                        }

                                                        openCardList.Remove(actorIndex);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Debug.LogException(ex);
                                                    }
                                                });
                                        }
                                        else
                                        {
                                            // The slot was emptied during the fall: the card is
                                            // recycled and its slot closed instead of rebounding.
                                            isPlayCreateCard = false;
                                            var actorIndex = actor.index;
                                            DOTween.Kill(cardItem.transform);
                                            scale?.ResetModule();
                                            scale?.OnComplete.RemoveAllListeners();
                                            ReturnObject(cardItem.transform);
                                            targetPool.CloseOneCard(actorIndex);
                                            // 格位已清空的卡也算落定，最後一張照常回呼
                                            if (openCardList.Count == 1)
                                            {
                                                // Unlike the landing branch, this uses the current
                                                // field rather than the list this call received.
                                                _selectCardCharacter.OpenSelectStatus(_currentCardList);
                                                callback?.Invoke();
                                                if (GameData.Inst.SelectCardIndex > -1)
                                                {
                                                    targetPool.ResetCardColor();
                                                    MonoSingleton<GameNormalServiceLocator>.Inst.GetService<CanvasUserCardPool>()
                                                        .SetSameCardColor(GameData.Inst.SelectCardIndex, false);
                                                }
                                            }
                                            openCardList.Remove(actorIndex);
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        Debug.LogException(e);
                                    }
                                });
                        }
                        else
                        {
                            // An empty slot gets its card recycled straight away and its slot
                            // closed; it is not counted in openCardList.
                            isPlayCreateCard = false;
                            DOTween.Kill(cardItem.transform);
                            scale?.ResetModule();
                            scale?.OnComplete.RemoveAllListeners();
                            ReturnObject(cardItem.transform);
                            targetPool.CloseOneCard(actor.index);
                        }
                    }
                }
                // 沒有卡片掉落時不會有完成回呼，直接結束
                if (openCardList.Count == 0)
                {
                    isPlayCreateCard = false;
                    callback?.Invoke();
                }
            }
        }

        /// <summary>
        /// 播放重排卡片掉落動畫
        /// </summary>
        /// <param name="MoveCardList"></param>
        /// <param name="isMoveCardList"></param>
        /// <param name="cardList">卡片清單</param>
        /// <param name="TargetPool">目標卡片位置</param>
        /// <param name="callback">動畫播放結束後呼叫的function</param>
        public void SortCardPool(List<int> MoveCardList, List<int> isMoveCardList, List<CardInfo> cardList, GameObject TargetPool,
            Action callback = null)
        {
            // MoveCardList and isMoveCardList are parallel: entry k says that the card sitting in
            // slot isMoveCardList[k] moves to the slot whose card has PosID MoveCardList[k]. Both
            // must have the same length.
            TargetCardPoolCharacter targetPool = TargetPool.GetComponent<TargetCardPoolCharacter>();
            _currentCardList = cardList;
            isResetCardList = false;
            // Shared with SetSortCard's completions, which count and remove entries in this list
            // to detect the last finisher.
            _openCardList = new List<int>();
            isPlaySortCard = true;
            // Cards still falling are handed over first; their source slots come back so the loop
            // below does not spawn a second card for them.
            List<int> continuedPosIDs = ContinueDroppingCards(MoveCardList, isMoveCardList, cardList, TargetPool, callback);
            for (int index = isMoveCardList.Count - 1; index >= 0; index--)
            {
                if (continuedPosIDs.Contains(isMoveCardList[index]))
                {
                    continue;
                }

                // The source slot is closed so the flying card stands in for it until it lands.
                targetPool.CloseOneCard(isMoveCardList[index]);
                int moveIndex = cardList.FindIndex((data) => data != null && data.PosID == MoveCardList[index]);
                if (isMoveCardList[index] >= 0)
                {
                    // When no card in cardList carries the destination PosID, nothing is animated
                    // and the slot stays closed.
                    if (moveIndex > -1)
                    {
                        GameObject cardItem = GetObject();
                        DOTween.Kill(cardItem.transform);
                        cardItem.transform.SetParent(_cardAniActiveList.transform);
                        // Starts on the source slot; SetSortCard then snaps x to the destination
                        // column and drops it from this height.
                        cardItem.transform.localPosition = _targetPoolCardPosList[isMoveCardList[index]];
                        SetSortCard(cardItem, moveIndex, index, MoveCardList, isMoveCardList, cardList, TargetPool, false,
                            callback);
                    }
                }
            }
            // Continued cards also register in _openCardList through SetSortCard, so this fires
            // only when neither path started an animation.
            if (_openCardList.Count == 0)
            {
                isPlaySortCard = false;
                if (callback != null)
                {
                    callback();
                }
            }
        }

        /// <summary>
        /// 在重排前銜接仍在掉落中的卡片（卡池重排時，正在掉落的卡片不該重置）。
        /// 依目前已過時間算出掉落中的瞬時速度或剩餘回彈時間，
        /// 回收原卡片後以新取出的卡片自目前位置接續播放到新的目標格位。
        /// </summary>
        /// <returns>被成功續接的卡片 posID 清單，供下方移動迴圈跳過</returns>
        private List<int> ContinueDroppingCards(List<int> MoveCardList, List<int> isMoveCardList,
            List<CardInfo> cardList, GameObject TargetPool, Action callback)
        {
            var continuedPosIDs = new List<int>();
            // Nothing in the animation container means nothing can be falling.
            if (_cardAniActiveList == null || _cardAniActiveList.transform.childCount == 0)
            {
                return continuedPosIDs;
            }

            // 先快照要續接的掉落中卡片，避免遍歷中 ReturnObject 修改 Hierarchy 造成索引錯位
            var droppingCards = new List<Transform>();
            for (int i = 0; i < _cardAniActiveList.transform.childCount; i++)
            {
                var child = _cardAniActiveList.transform.GetChild(i);
                // Only cards with a DropState are resumed; cards that only scale have none and are
                // left to FinishInPlaceCardAni.
                if (_dropStateMap.ContainsKey(child))
                {
                    droppingCards.Add(child);
                }
            }

            if (droppingCards.Count == 0)
            {
                return continuedPosIDs;
            }

            var targetPool = TargetPool.GetComponent<TargetCardPoolCharacter>();

            // MoveCardList 為排序目標的 posID 清單
            // 先建立排序後仍有卡片的來源索引清單
            var sourceSortedList = new List<int>();
            // Collects the slots that will receive a sorted card. A falling card that is not
            // itself moving but whose own slot is in this list loses its slot and is treated as
            // empty below.
            for (var i = 0; i < MoveCardList.Count; i++)
            {
                int sourceIdx = cardList.FindIndex((data) => data != null && data.PosID == MoveCardList[i]);
                if (sourceIdx > -1)
                {
                    sourceSortedList.Add(sourceIdx);
                }
            }

            // 掉落中卡片改由重排接手，清除建立卡片的播放狀態
            isPlayCreateCard = false;
            isPlaySkillCreateCard = false;

            foreach (var cardItem in droppingCards)
            {
                var actor = cardItem.GetComponent<CardActor>();
                // The slot this card was falling towards.
                int originalPos = actor.index;

                // 找出此角色在排序目標中的位置（若不在則為 -1）
                int moveIndex = isMoveCardList.IndexOf(originalPos);

                // 目標格位
                //   有排序目標 → 依 MoveCardList 找出新位置
                //   不在排序目標 → 用 originalPos 自身
                int targetSlot = moveIndex > -1
                    ? cardList.FindIndex((data) => data != null && data.PosID == MoveCardList[moveIndex])
                    : originalPos;

                // The card is dropped without replacement when its target is out of range or
                // empty, or when it stays put but a sorted card is taking its slot.
                bool isEmpty = targetSlot < 0 || targetSlot >= cardList.Count
                    || cardList[targetSlot] == null
                    || (moveIndex < 0 && sourceSortedList.Contains(originalPos));

                var dropState = _dropStateMap[cardItem];
                // 截至現在已播放的時間
                float tweenElapsed = (dropState.Tween != null && dropState.Tween.IsActive())
                    ? dropState.Tween.Elapsed()
                    : (dropState.FallTime + dropState.ReboundTime);
                // For PlayCreateCardAni's rebound leg the offset supplies the fall time; for a
                // SetSortCard sequence the offset is 0 and the sequence's own elapsed time covers
                // both legs.
                float elapsed = dropState.TweenOffset + tweenElapsed;

                // 在回收前記錄目前位置
                Vector3 cardPos = cardItem.transform.localPosition;

                // The old card is stopped and recycled, and ReturnObject removes its map entry;
                // the local dropState keeps the values still needed.
                DOTween.Kill(cardItem.transform);
                var scale = cardItem.GetComponent<CharacterScale>();
                scale?.ResetModule();
                scale?.OnComplete.RemoveAllListeners();
                ReturnObject(cardItem.transform);

                // Only moved cards are reported, because only their source slots appear in the
                // sort loop.
                if (moveIndex > -1)
                {
                    continuedPosIDs.Add(originalPos);
                }

                if (isEmpty)
                {
                    targetPool.CloseOneCard(originalPos);
                    continue;
                }

                // The rebound leg can be finished in place only when the card keeps its original
                // slot.
                var cont = new DropContinue
                {
                    IsSameTarget = targetSlot == originalPos,
                    ReboundTime = dropState.ReboundTime,
                    BaseFallTime = dropState.BaseFallTime,
                    BaseAvgSpeed = dropState.BaseAvgSpeed,
                    IgnoreTimeScale = dropState.IgnoreTimeScale
                };

                // 掉落中 = 已過時間尚未超過 FallTime
                if (dropState.FallTime > 0 && elapsed < dropState.FallTime)
                {
                    // For an OutQuad fall of distance d over time T, speed is 2d/T·(1−p). With d
                    // 920, T 0.5 and 0.25 s elapsed, p is 0.5 and the speed is 1840 units per
                    // second.
                    float progress = elapsed / dropState.FallTime;
                    // 目前的瞬時速度（單位/秒）
                    cont.Speed = 2f * dropState.FallDistance / dropState.FallTime * (1f - progress);
                }
                else
                {
                    // 回彈中：剩餘回彈時間 = 原始回彈時長 - 在回彈階段已過時間
                    cont.IsRebounding = true;
                    // With ReboundTime 0.15, FallTime 0.5 and 0.6 s elapsed, 0.05 s of rebound
                    // remain; a finished tween gives 0, later floored at 0.01.
                    cont.ReboundRemainTime = dropState.ReboundTime - (elapsed - dropState.FallTime);
                }

                // A fresh pooled card takes over at the recorded position, with targetSlot as its
                // destination and the captured physics in cont.
                var newCardItem = GetObject();
                DOTween.Kill(newCardItem.transform);
                newCardItem.transform.SetParent(_cardAniActiveList.transform);
                newCardItem.transform.localPosition = cardPos;
                SetSortCard(newCardItem, targetSlot, moveIndex, MoveCardList, isMoveCardList, cardList, TargetPool, true,
                    callback, cont);
            }

            return continuedPosIDs;
        }

        /// <summary>
        /// 重置卡片容器
        /// </summary>
        public void ResetCardList()
        {
            // The loop always takes child 0, so it ends only when ReturnObject moves each child
            // out of this container.
            int index = 0;
            _openCardList = new List<int>();
            // Clears every play flag and leaves isResetCardList set until the next entry-point
            // call.
            isResetCardList = true;
            isPlaySortCard = false;
            isPlayCreateCard = false;
            isPlaySkillCreateCard = false;
            while (_cardAniActiveList.transform.childCount > 0)
            {
                Transform child = _cardAniActiveList.transform.GetChild(index);
                // Kills tweens bound to the transform, which include the sort sequences since they
                // are targeted at it.
                DOTween.Kill(child);
                CharacterScale scale =
                    child.GetComponent<CharacterScale>();
                scale?.ResetModule();
                scale?.OnComplete.RemoveAllListeners();
                ReturnObject(child);
            }
        }

        /// <summary>
        /// 把原地播放中（位置即終點）的動畫卡立刻結束並回收，直接設定目標格位，
        /// 有 DropState 的掉落卡由 ContinueDroppingCards 接續，這裡只處理其餘卡片。
        /// </summary>
        public void FinishInPlaceCardAni(List<CardInfo> cardList, GameObject TargetPool)
        {
            if (_cardAniActiveList == null || _cardAniActiveList.transform.childCount == 0)
            {
                return;
            }

            var targetPool = TargetPool.GetComponent<TargetCardPoolCharacter>();
            // Walks backwards so that removing a child does not shift the ones still to visit.
            for (int index = _cardAniActiveList.transform.childCount - 1; index >= 0; index--)
            {
                var child = _cardAniActiveList.transform.GetChild(index);
                // Falling cards are skipped here and left for ContinueDroppingCards.
                if (_dropStateMap.ContainsKey(child))
                {
                    continue;
                }

                var actor = child.GetComponent<CardActor>();
                // Read before ReturnObject resets the actor.
                int posID = actor.index;

                DOTween.Kill(child);
                var scale = child.GetComponent<CharacterScale>();
                scale?.ResetModule();
                scale?.OnComplete.RemoveAllListeners();
                ReturnObject(child);
                isPlaySkillCreateCard = false;

                // The slot is settled straight from the given list: filled when a card is there
                // and closed when it is empty, with out-of-range indexes ignored.
                if (cardList != null && posID >= 0 && posID < cardList.Count)
                {
                    if (cardList[posID] != null)
                    {
                        SetOpenCard(posID, targetPool, cardList[posID]);
                    }
                    else
                    {
                        targetPool.CloseOneCard(posID);
                    }
                }
            }
        }

        /// <summary>
        /// 設定排序卡片
        /// </summary>
        /// <param name="cardItem">卡片物件</param>
        /// <param name="currentIndex">目前位置</param>
        /// <param name="index">索引位置</param>
        /// <param name="MoveCardList">移動卡片清單</param>
        /// <param name="cardList">卡片清單</param>
        /// <param name="TargetPool">目標卡片位置</param>
        /// <param name="isCardCreating"></param>
        /// <param name="callback">動畫播放結束後呼叫的function </param>
        /// <param name="cont">續接中斷重排時，銜接前置動畫的物理狀態；null 代表完整播放動畫</param>
        private async void SetSortCard(GameObject cardItem, int currentIndex, int index, List<int> MoveCardList, List<int> isMoveCardList,
            List<CardInfo> cardList, GameObject TargetPool, bool isCardCreating = false, Action callback = null, DropContinue cont = null)
        {
            var actor = cardItem.GetComponent<CardActor>();
            var targetPool = TargetPool.GetComponent<TargetCardPoolCharacter>();
            // currentIndex is the destination slot; it must be a valid index into cardList because
            // the card data is read before any range check.
            actor.index = currentIndex;
            actor.isSelf = true;
            actor.CardInfoData = cardList[currentIndex];
            actor.SetCardAttributes(cardList[currentIndex], false, true);
            if (_isDebuffGrey || (cardList[currentIndex] != null && !cardList[currentIndex].IsNormal))
            {
                actor.SetGrayColor(true);
                actor.ClearCanUseHint();
            }
            else if (GameData.Inst.SelectCardIndex > -1)
            {
                if (targetPool.GetSameCardAttributesType(GameData.Inst.SelectCardIndex) == cardList[currentIndex].AttributesType)
                {
                    actor.SetGrayColor(false);
                    actor.ShowCanUseHint();
                }
                else
                {
                    actor.SetGrayColor(true);
                    actor.ClearCanUseHint();
                }
            }
            else
            {
                actor.SetGrayColor(false);
                actor.ClearCanUseHint();
            }

            //判斷是否為單卡動畫或多卡動畫
            float dropTime = selectDropTime;
            ReboundTime = GameData.Inst.selectDoneDropTime[1];
            // Resumed cards use the creation drop and rebound durations instead of the sort ones.
            if (isCardCreating)
            {
                dropTime = Mathf.Max(GameData.Inst.dropDuration[0], 0.01f);
                ReboundTime = Mathf.Max(GameData.Inst.dropDuration[1], 0.01f);
            }

            // Each destination is counted once even if two cards target it.
            if (!_openCardList.Contains(currentIndex))
            {
                _openCardList.Add(currentIndex);
            }

            float clampedDropTime = Mathf.Max(dropTime, 0.01f);

            int idx = currentIndex;
            Transform targetTransform = TargetPool.transform;
            // A destination without a matching child in the target pool ends the method without
            // starting an animation.
            if (idx < 0 || idx >= targetTransform.childCount)
                return;
            Transform targetCard = targetTransform.GetChild(currentIndex);
            float targetOriginalY = targetCard.localPosition.y;
            // Overshoot point 60 units below the destination, mirroring PlayCreateCardAni.
            float targetY = targetOriginalY - exceedY;
            DOTween.Kill(cardItem.transform);
            // A card whose slot is now empty still plays at scale 0; its completion then skips
            // filling the slot.
            if (_currentCardList[idx] != null)
            {
                cardItem.gameObject.SetActive(true);
                cardItem.transform.localScale = new Vector3(1, 1, 1);
                // x snaps to the destination column at once while y is kept, so the card only
                // travels vertically.
                cardItem.transform.localPosition = new Vector3(targetCard.localPosition.x, cardItem.transform.localPosition.y, 0);
            }
            else
            {
                cardItem.gameObject.SetActive(true);
                cardItem.transform.localScale = new Vector3(0, 0, 0);
            }

            // 計算動畫參數：掉落段（目前 y → 目標下方）+ 回彈段（→ 目標 y）
            float fallTime = clampedDropTime;          // 掉落時長，續接時依此覆蓋
            float reboundDuration = Mathf.Max(ReboundTime, 0.01f);// 回彈時長，續接時依此覆蓋
            bool skipFall = false;                     // 是否跳過掉落段
            bool ignoreTimeScale = true;
            float baseFallTime = clampedDropTime;      // 原始掉落時間（DropState 初始化用）
            // Average speed of a full, uninterrupted fall from the current height; stored so a
            // later resume can reuse it.
            float baseAvgSpeed = Mathf.Max(cardItem.transform.localPosition.y - targetY, 1f) / clampedDropTime; // 原始掉落平均速度

            if (cont != null)
            {
                baseFallTime = Mathf.Max(cont.BaseFallTime, 0.01f);
                baseAvgSpeed = cont.BaseAvgSpeed;
                ignoreTimeScale = cont.IgnoreTimeScale;
                reboundDuration = Mathf.Max(cont.ReboundTime, 0.01f);
                // Still rebounding towards the same slot: only the remaining rebound is played,
                // from where the card is.
                if (cont.IsRebounding && cont.IsSameTarget)
                {
                    // 回彈中且目標相同：不重播掉落，只播完剩餘回彈
                    skipFall = true;
                    reboundDuration = Mathf.Max(cont.ReboundRemainTime, 0.01f);
                }
                else
                {
                    // A new fall is sized so that OutQuad starts at the captured speed, T = 2d/v.
                    // A rebounding card being moved reuses BaseAvgSpeed; with 1840 and 300 units
                    // to go, T ≈ 0.326 s, clamped to at most baseFallTime.
                    var dropDistance = cardItem.transform.localPosition.y - targetY;
                    var baseSpeed = cont.IsRebounding ? cont.BaseAvgSpeed : cont.Speed;
                    // At or below the overshoot point there is nothing to fall, so the fall leg
                    // shrinks to 0.01 s.
                    if (dropDistance <= 0)
                    {
                        fallTime = 0.01f;
                    }
                    else if (baseSpeed > 0.01f)
                    {
                        fallTime = Mathf.Clamp(2f * dropDistance / baseSpeed, 0.01f, baseFallTime);
                    }
                    else
                    {
                        fallTime = baseFallTime;
                    }
                }
            }

            // TweenOffset stays 0 here because the sequence's elapsed time already spans both
            // legs.
            var dropState = new DropState
            {
                FallDistance = !skipFall ? cardItem.transform.localPosition.y - targetY : 0,
                FallTime = !skipFall ? fallTime : 0,
                ReboundTime = reboundDuration,
                BaseFallTime = baseFallTime,
                BaseAvgSpeed = baseAvgSpeed,
                IgnoreTimeScale = ignoreTimeScale
            };

            // Targeted at the transform so DOTween.Kill on the card stops it, and linked to the
            // card object with PlayOnEnable.
            var dropSeq = DOTween.Sequence()
                .SetTarget(cardItem.transform)
                .SetAutoKill(true)
                .SetUpdate(UpdateType.Normal, ignoreTimeScale)
                .SetLink(cardItem, LinkBehaviour.PlayOnEnable)
                .SetEase(Ease.Linear);

            // 掉落段
            if (!skipFall)
            {
                dropSeq.Append(cardItem.transform.DOLocalMove(new Vector3(targetCard.localPosition.x, targetY), fallTime)
                    .SetEase(Ease.OutQuad));
            }

            // 回彈段
            dropSeq.Append(cardItem.transform.DOLocalMove(
                new Vector3(targetCard.localPosition.x, targetOriginalY),
                reboundDuration
            ).SetEase(Ease.OutQuad));
            // A ResetCardList that happened after this started suppresses slot filling, pooling
            // and the callback.
            dropSeq.OnComplete(() =>
            {
                if (isResetCardList)
                {
                    return;
                }

                actor.index = idx;
                // The position in the open list is taken before removal, so the entry removed is
                // this card's own slot.
                int openIndex = _openCardList.IndexOf(idx);
                if (_currentCardList[idx] != null)
                {
                    actor.CardInfoData = _currentCardList[idx];
                    SetOpenCard(idx, targetPool, actor.CardInfoData, true);
                }

                // The card returns to the pool only after its slot has been filled, so the slot is
                // never shown empty between the two.
                ReturnObject(cardItem.transform);

                // As in the create paths, the finisher that sees one entry runs the callback and
                // reapplies the selection colouring.
                if (_openCardList.Count == 1)
                {
                    isPlaySortCard = false;
                    callback?.Invoke();
                    if (GameData.Inst.SelectCardIndex > -1)
                    {
                        targetPool.ResetCardColor();
                        MonoSingleton<GameNormalServiceLocator>.Inst.GetService<CanvasUserCardPool>().SetSameCardColor(GameData.Inst.SelectCardIndex, false);
                    }
                }

                if (openIndex >= 0 && openIndex < _openCardList.Count)
                {
                    _openCardList.RemoveAt(openIndex);
                }
            }).OnKill(() => { });

            dropState.Tween = dropSeq;

            // Registered so a sort that arrives mid-flight can resume this card through
            // ContinueDroppingCards.
            _dropStateMap[cardItem.transform] = dropState;

            dropSeq.Play();
        }

        /// <summary>
        /// 設定卡片
        /// </summary>
        /// <param name="index">卡片位置</param>
        /// <param name="TargetPool"></param>
        /// <param name="card">卡片資訊</param>
        private void SetOpenCard(int index, TargetCardPoolCharacter TargetPool, CardInfo card, bool isDrop = false)
        {
            TargetPool.SetCard(index, card, isDrop);
            // In the debuff state every filled slot is also locked grey.
            if (_isDebuffGrey)
            {
                TargetPool.SetSlideLockGray(index);
            }
        }

        /// <summary>
        /// 中獎狀態：強制掉落卡與後續生成的卡變灰
        /// </summary>
        public void SetDebuffGrey(bool active)
        {
            _isDebuffGrey = active;
            // Turning the state off only affects cards created later; cards already in flight stay
            // grey.
            if (!active || _cardAniActiveList == null)
            {
                return;
            }

            for (int i = 0; i < _cardAniActiveList.transform.childCount; i++)
            {
                var actor = _cardAniActiveList.transform.GetChild(i).GetComponent<CardActor>();
                if (actor == null)
                {
                    continue;
                }

                actor.SetGrayColor(true);
                actor.ClearCanUseHint();
            }
        }

        /// <summary>
        /// 將掉落中且 PosID 符合的卡片鎖住（變灰），不觸發重新排序
        /// </summary>
        /// <param name="posID">格子 PosID</param>
        public void SetDroppingCardLock(int posID, bool grey)
        {
            if (_cardAniActiveList == null)
            {
                return;
            }

            // The debuff state overrides a request to un-grey.
            if (_isDebuffGrey)
            {
                grey = true;
            }

            for (int i = 0; i < _cardAniActiveList.transform.childCount; i++)
            {
                var actor = _cardAniActiveList.transform.GetChild(i).GetComponent<CardActor>();
                // Matches on actor.index, the slot the card is heading for.
                if (actor != null && actor.index == posID)
                {
                    actor.SetGrayColor(grey);
                    // Un-greying leaves the can-use hint as it was.
                    if (grey)
                    {
                        actor.ClearCanUseHint();
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// 使用ObjectPool取得
        /// </summary>
        /// <returns></returns>
        private GameObject GetObject()
        {
            var cardItem = _cardItemPool.Spawn().gameObject;
            // Tweens left on a reused object are stopped before anyone animates it.
            DOTween.Kill(cardItem.transform);
            return cardItem;
        }

        /// <summary>
        /// 回到objectPool
        /// </summary>
        /// <param name="trans"></param>
        private void ReturnObject(Transform trans)
        {
            var actor = trans.GetComponent<CardActor>();
            // Hides the actor's linked selection card before resetting it.
            if (actor != null && actor.selectCardActor != null)
            {
                actor.selectCardActor.Hide();
            }

            if (actor != null)
            {
                actor.Reset();
            }

            // Forgetting the drop state keeps ContinueDroppingCards from resuming a card that has
            // already been recycled.
            _dropStateMap.Remove(trans);
            DOTween.Kill(trans);
            _cardItemPool.Despawn(actor);
        }

        /// <summary>
        /// 移動動畫播放完畢
        /// </summary>
        private void OnMovementComplete(Character character)
        {
            // Movement module and listeners are reset so the pooled card carries no handlers into
            // its next use.
            CharacterMovement movement =
                character.GetComponent<CharacterMovement>();
            movement?.ResetModule();
            movement?.OnComplete.RemoveAllListeners();
            ReturnObject(character.transform);
        }

        /// <summary>
        /// 縮放動畫播放完畢
        /// </summary>
        private void OnScaleComplete(Character character)
        {
            // Reset and listener removal come before pooling, so the next spawn of this card does
            // not fire old completion handlers.
            CharacterScale scale =
                character.GetComponent<CharacterScale>();
            scale?.ResetModule();
            scale?.OnComplete.RemoveAllListeners();
            ReturnObject(character.transform);
        }
    }
}
