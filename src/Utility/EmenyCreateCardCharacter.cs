/*
 * Animates enemy card visuals over a slot board: pooled CardActor objects are spawned under a
 * child found by the name "cardCreateAni", scaled in, dropped from above or moved between slots,
 * and then returned to the pool while the TargetCardPoolCharacter slot is opened with SetCard or
 * closed with CloseOneCard. Every animated visual stands in for a real slot, so each flow closes
 * or hides the slot first and opens it only when the visual lands. The flows share
 * _currentCardList, the latest list passed in, so a landing visual checks the newest data rather
 * than the list it started with. Each flow counts pending indices and runs its callback when the
 * last one completes. Drops are recorded in _dropStateMap so SortCardPool can take over a card
 * mid-flight and keep its speed. Start must run before any flow, because it creates the pool and
 * finds the container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using Utility.Other;
using UnityEngine;
using Utility.Singleton;
using Random = UnityEngine.Random;

namespace Utility
{
    /// <summary>
    /// Inherits from CharacterModule and overrides its Start; all animation entry points are public
    /// methods called with a board GameObject that carries a TargetCardPoolCharacter.
    /// </summary>
    public class EmenyCreateCardCharacter : CharacterModule
    {
        /// <summary>
        /// Parent of every visual in flight; ContinueDroppingCards, ResetCardList and
        /// FinishInPlaceCardAni walk its children to find work to finish or take over.
        /// </summary>
        private GameObject _cardAniActiveList;
        /// <summary>
        /// Parent handed to the pool; Start falls back to this object's own transform when it is
        /// not assigned.
        /// </summary>
        public Transform ItemSpawnTarget;
        public GameObject CardItem;
        public float DropTime;
        public float DropMoveCount;

        protected  readonly Dictionary<string, GameObject> RootTransformCache = new Dictionary<string, GameObject>();

        /// <summary>
        /// Rebound duration read by PlayCreateCardAni at the moment each card lands. SetSortCard
        /// overwrites it on every call, so after a sort a later create drop rebounds for the sort's
        /// duration instead of 0.15 s.
        /// </summary>
        float ReboundTime = 0.15f;
        /// <summary>
        /// Fall duration for a plain sort move; continued cards use GameData's dropDuration
        /// instead.
        /// </summary>
        float selectDropTime = 0.5f;
        /// <summary>
        /// How far below the slot a falling card overshoots before rebounding. For example, a slot
        /// at y -100 gives a dip to -115 and a rebound back up to -100.
        /// </summary>
        float exceedY = 15f;
        bool isPlayCreateCard = false;
        bool isPlaySkillCreateCard = false;
        bool isPlaySortCard = false;
        /// <summary>
        /// Set by ResetCardList and cleared by each flow when it starts; while it is set, a sort
        /// move's completion handler returns without opening the slot or counting down.
        /// </summary>
        bool isResetCardList = false;
        /// <summary>
        /// Completion handlers read this field, not the list captured when they started. A newer
        /// call therefore decides whether a landing card opens or closes its slot.
        /// </summary>
        private List<CardInfo> _currentCardList = new List<CardInfo>();
        /// <summary>
        /// Local y from which PlayCreateCardAni starts every dropped card.
        /// </summary>
        float _startPosY = 760;
        /// <summary>
        /// Slot indices of sort moves still in flight; SetSortCard adds to it and its completion
        /// handler removes from it. SortCardPool and ResetCardList replace it with a new list.
        /// </summary>
        List<int> _openCardList = new List<int>();
        private ObjectPool<CardActor> _cardItemPool;
        /// <summary>
        /// Each of the four flags hides one group of four PosIDs in CheckHide; they only affect
        /// cards configured after they change.
        /// </summary>
        private bool _hideLayer0;
        private bool _hideLayer1;
        private bool _hideLayer2;
        private bool _hideLayer3;
        private CancellationTokenSource cts = new CancellationTokenSource();

        #region Gravity / Simulated Flight State

        /// <summary>
        /// Record of one visual's drop, kept in _dropStateMap under its transform, from which
        /// ContinueDroppingCards works out how far through the fall or rebound the card is and how
        /// fast it moves.
        /// </summary>
        private class DropState
        {
            public Tween Tween;
            public float TweenOffset;   // 本輪 tween 開始時累積的飛行時間（用於中斷續接）
            /// <summary>
            /// Distance from the start y to the dip below the slot; zero when only a rebound was
            /// played.
            /// </summary>
            public float FallDistance;
            public float FallTime;
            public float ReboundTime;
            public float BaseFallTime;  // 桌面基準落體秒數，用於續接時 FallTime 上限
            public float BaseAvgSpeed;  // FallDistance / BaseFallTime
            public bool IgnoreTimeScale;

        }

        /// <summary>
        /// Snapshot built by ContinueDroppingCards and passed to SetSortCard so the replacement
        /// visual resumes at the same phase and speed.
        /// </summary>
        private class DropContinue
        {
            public float    Speed;          // 中斷瞬間速度
            public bool     IsRebounding;
            /// <summary>
            /// True when the card keeps its slot; together with IsRebounding it lets SetSortCard
            /// skip the fall and only finish the rebound.
            /// </summary>
            public bool     IsSameTarget;
            /// <summary>
            /// Rebound seconds still left when the card was taken over.
            /// </summary>
            public float    ReboundRemainTime;
            public float    ReboundTime;
            public float    BaseFallTime;
            public float    BaseAvgSpeed;
            public bool     IgnoreTimeScale;
        }

        // key 用 Transform（穩定），避免 cardItem.name 字串分配的 GC
        private readonly Dictionary<Transform, DropState> _dropStateMap = new Dictionary<Transform, DropState>();
        #endregion

        
        /// <summary>
        /// Sets up the pool and looks up the animation container; every flow below depends on both.
        /// </summary>
        protected override void Start()
        {

            if (ItemSpawnTarget == null)
            {
                ItemSpawnTarget = this.transform;
            }

            // Builds the pool from the CardItem prefab, with 20 as its count argument, under
            // ItemSpawnTarget; GetObject and ReturnObject go through it.
            _cardItemPool = new ObjectPool<CardActor>(CardItem, 20, false, ItemSpawnTarget, "");


            // Looks up the container child by name, using RootTransformCache as the cache passed
            // to Utilities.Select.
            _cardAniActiveList = Utilities.Select(RootTransformCache, this.transform, "cardCreateAni");
        }

        /// <summary>
        /// Hides every PosID group; visuals already on screen keep their state until CheckHide runs
        /// for them again.
        /// </summary>
        public void HideAll()
        {
            SetHideLayer(0);
            SetHideLayer(1);
            SetHideLayer(2);
            SetHideLayer(3);
        }

        /// <summary>
        /// Indices outside 0 to 3 match no case and change nothing.
        /// </summary>
        public void SetHideLayer(int index)
        {
            switch (index)
            {
                case 0:
                    _hideLayer0 = true;
                    break;
                case 1:
                    _hideLayer1 = true;
                    break;
                case 2:
                    _hideLayer2 = true;
                    break;
                case 3:
                    _hideLayer3 = true;
                    break;
            }
        }

        public void ShowAll()
        {

            SetShowLayer(0);
            SetShowLayer(1);
            SetShowLayer(2);
            SetShowLayer(3);
        }

        /// <summary>
        /// Mirror of SetHideLayer; indices outside 0 to 3 are ignored.
        /// </summary>
        public void SetShowLayer(int index)
        {
            switch (index)
            {
                case 0:
                    _hideLayer0 = false;
                    break;
                case 1:
                    _hideLayer1 = false;
                    break;
                case 2:
                    _hideLayer2 = false;
                    break;
                case 3:
                    _hideLayer3 = false;
                    break;
            }
        }

        /// <summary>
        /// Scales in a fresh visual at each index in changeCardIdxList that holds a card. An empty
        /// list, or one whose indices all hold no card, calls back at once.
        /// </summary>
        public void ChangeNormalCardAni(List<CardInfo> cardList, GameObject TargetPool, List<int> changeCardIdxList, Action callback = null)
        {
            // TargetPool must carry a TargetCardPoolCharacter; the slot children of the same
            // object give the positions.
            TargetCardPoolCharacter targetPool = TargetPool.GetComponent<TargetCardPoolCharacter>();
            _currentCardList = cardList;
            isResetCardList = false;
            // The flag is cleared again by the last completion, by the empty-list return or by the
            // zero-count check after the loop.
            isPlaySkillCreateCard = true;
            List<int> openCardList = new List<int>();
            if (changeCardIdxList.Count == 0)
            {
                if (callback != null)
                {
                    isPlaySkillCreateCard = false;
                    callback();
                }
                return;
            }
            // Only slots that hold a card and are listed in changeCardIdxList get a visual;
            // Contains scans the index list for each slot.
            for (int i = 0; i < cardList.Count; i++)
            {
                if (cardList[i] != null)
                {
                    if (changeCardIdxList.Count > 0 && changeCardIdxList.Contains(i))
                    {

                        // The real slot is closed so that only the scaling copy shows until the
                        // completion handler reopens it.
                        targetPool.CloseOneCard(i);
                        GameObject cardItem = GetObject();
                        CardActor actor = cardItem.GetComponent<CardActor>();
                        CharacterScale scale = cardItem.GetComponent<CharacterScale>();
                        cardItem.transform.SetParent(_cardAniActiveList.transform);
                        // The visual copies slot i's localPosition, so it scales in where that
                        // slot child sits.
                        cardItem.transform.localPosition = TargetPool.transform.GetChild(i).localPosition;
                        actor.SetGrayColor(false);
                        actor.CardInfoData = cardList[i];
                        actor.isSelf = false;
                        actor.SetCardAttributes(cardList[i], false, false);
                        actor.index = i;
                        CheckHide(cardList[i].PosID, actor);
                        // Since _currentCardList is cardList and slot i was checked non-null
                        // above, the scale branch is the one taken here.
                        if (_currentCardList[i] != null)
                        {
                            actor.DoScale();
                            openCardList.Add(i);
                        }
                        else
                        {
                            cardItem.transform.localScale = new Vector3(0, 0, 0);
                        }
                        // A per-iteration copy of i, so each listener sees its own slot and not
                        // the loop variable's final value.
                        int openIndex = i;
                        if (scale == null) continue;
                        // The listener returns the visual to the pool, reopens the slot if the
                        // newest list still has a card there, and counts down.
                        scale.OnComplete.AddListener(character =>
                        {
                            OnScaleComplete(character);
                            int checkIndex = openIndex;
                            if (_currentCardList[checkIndex] != null)
                            {
                                SetOpenCard(checkIndex, targetPool, actor.CardInfoData);
                            }
                            // The count is checked before removal, so the handler that sees
                            // exactly one pending index is the last. With three cards the handlers
                            // see 3, 2 and 1, and the third runs the callback.
                            if (openCardList.Count == 1)
                            {
                                isPlaySkillCreateCard = false;
                                if (callback != null)
                                {
                                    callback();
                                }
                            }
                            openCardList.Remove(checkIndex);
                        });
                    }
                }
            }
            // No index was scaled, for example when every listed index points at an empty slot, so
            // the callback runs at once.
            if (openCardList.Count == 0)
            {
                isPlaySkillCreateCard = false;
                callback?.Invoke();
            }
        }

        /// <summary>
        /// Scales in cards at slots that were empty in originalList, or at every filled slot when
        /// originalList is empty. Equal lists, or lists with no such slot, call back at once.
        /// </summary>
        public void CreateNormalCardAni(List<CardInfo> cardList, List<CardInfo> originalList, GameObject TargetPool, Action callback = null)
        {
            TargetCardPoolCharacter targetPool = TargetPool.GetComponent<TargetCardPoolCharacter>();
            _currentCardList = cardList;
            isResetCardList = false;
            isPlaySkillCreateCard = true;
            List<int> openCardList = new List<int>();
            // Compares element by element with the default equality; identical lists mean no slot
            // gained a card.
            bool isSame = cardList.SequenceEqual(originalList);
            if (isSame)
            {
                if (callback != null)
                {
                    isPlaySkillCreateCard = false;
                    callback();
                }
                return;
            }
            for (int i = 0; i < cardList.Count; i++)
            {
                if (cardList[i] != null)
                {
                    // Parsed as (non-empty and null before) or empty. An empty originalList treats
                    // every filled slot as new; otherwise originalList must be at least as long as
                    // cardList. For example, cardList [A,B,null,C] against [A,null,null,null]
                    // animates indices 1 and 3.
                    if (originalList.Count != 0 && originalList[i] == null || originalList.Count == 0)
                    {
                        GameObject cardItem = GetObject();
                        CardActor actor = cardItem.GetComponent<CardActor>();
                        CharacterScale scale = cardItem.GetComponent<CharacterScale>();
                        cardItem.transform.SetParent(_cardAniActiveList.transform);
                        cardItem.transform.localPosition = TargetPool.transform.GetChild(i).localPosition;
                        actor.SetGrayColor(false);
                        actor.CardInfoData = cardList[i];
                        actor.isSelf = false;
                        actor.SetCardAttributes(cardList[i], false, false);
                        actor.index = i;
                        CheckHide(cardList[i].PosID, actor);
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
                        if (scale == null) continue;
                        scale.OnComplete.AddListener(character =>
                        {
                            OnScaleComplete(character);
                            int checkIndex = openIndex;
                            if (_currentCardList[checkIndex] != null)
                            {
                                SetOpenCard(checkIndex, targetPool, actor.CardInfoData);
                            }
                            if (openCardList.Count == 1)
                            {
                                isPlaySkillCreateCard = false;
                                if (callback != null)
                                {
                                    callback();
                                }
                            }
                            openCardList.Remove(checkIndex);
                        });
                    }
                }
            }
            if (openCardList.Count == 0)
            {
                isPlaySkillCreateCard = false;
                callback?.Invoke();
            }
        }

        /// <summary>
        /// Drops new cards from _startPosY into slots that were empty in originalList: a fall that
        /// overshoots the slot, then a rebound up onto it. The callback runs after the last card
        /// lands, or at once when no card drops.
        /// </summary>
        public void PlayCreateCardAni(List<CardInfo> cardList, List<CardInfo> originalList, GameObject TargetPool, Action callback = null)
        {
            TargetCardPoolCharacter targetPool = TargetPool.GetComponent<TargetCardPoolCharacter>();
            _currentCardList = cardList;
            isResetCardList = false;
            List<int> openCardList = new List<int>();

            bool isSame = cardList.SequenceEqual(originalList);
            // Set before the equality check, so it is raised even when nothing drops; the early
            // return clears it only when a callback is given.
            isPlayCreateCard = true;
            if (isSame)
            {
                if (callback != null)
                {
                    isPlayCreateCard = false;
                    callback();
                }
                return;
            }

            cts = new CancellationTokenSource();
            for (int i = 0; i < cardList.Count; i++)
            {
                if (cardList[i] != null)
                {
                    if (originalList.Count != 0 && originalList[i] == null || originalList.Count == 0)
                    {
                        GameObject cardItem = GetObject();
                        CardActor actor = cardItem.GetComponent<CardActor>();
                        CharacterScale scale = cardItem.GetComponent<CharacterScale>();

                        // Stops any tween still attached to the pooled transform before it is
                        // placed at the start height.
                        DOTween.Kill(cardItem.transform);
                        cardItem.transform.SetParent(_cardAniActiveList.transform);
                        // The start x comes from one of the first four slot children, by i % 4;
                        // the later tween only moves y. For example, i 6 starts above child 2 and
                        // falls in that column to slot 6's height.
                        switch (i % 4)
                        {
                            case 0:
                                cardItem.transform.localPosition = new Vector3(TargetPool.transform.GetChild(0).localPosition.x, _startPosY);
                                break;
                            case 1:
                                cardItem.transform.localPosition = new Vector3(TargetPool.transform.GetChild(1).localPosition.x, _startPosY);
                                break;
                            case 2:
                                cardItem.transform.localPosition = new Vector3(TargetPool.transform.GetChild(2).localPosition.x, _startPosY);
                                break;
                            case 3:
                                cardItem.transform.localPosition = new Vector3(TargetPool.transform.GetChild(3).localPosition.x, _startPosY);
                                break;
                        }
                        actor.SetGrayColor(false);
                        actor.CardInfoData = cardList[i];
                        actor.isSelf = false;
                        actor.SetCardAttributes(cardList[i], false, false);
                        cardItem.gameObject.SetActive(true);
                        cardItem.transform.localScale = new Vector3(1, 1, 1);
                        CheckHide(cardList[i].PosID, actor);
                        // Fall seconds come from GameData's dropDuration[0], floored at 0.01 s so
                        // the speed division below never divides by zero.
                        float dropTime = Mathf.Max(GameData.Inst.dropDuration[0], 0.01f);
                        actor.index = i;
                        openCardList.Add(i);

                        int index = i;
                        // A slot at y -100 gives yEnd -115 and a fallDistance of 760 - (-115) =
                        // 875.
                        float localPosY = TargetPool.transform.GetChild(index).localPosition.y;
                        float yEnd = localPosY - exceedY;
                        float fallDistance = _startPosY - yEnd;
                        // cardList[i] was checked non-null above and _currentCardList is cardList,
                        // so the drop branch is taken here.
                        if (_currentCardList[actor.index] != null)
                        {
                            {
                                float reboundTime = Mathf.Max(ReboundTime, 0.01f);
                                // The average speed is saved so a continued drop keeps the same
                                // pace; 875 over 0.5 s is 1750 per second. The 1-unit floor keeps
                                // it positive.
                                float dropAvgSpeed = Mathf.Max(fallDistance, 1f) / dropTime;
                                DropState newState = new DropState
                                {
                                    FallDistance = fallDistance,
                                    FallTime     = dropTime,
                                    ReboundTime  = reboundTime,
                                    BaseFallTime = dropTime,
                                    BaseAvgSpeed = dropAvgSpeed,
                                    IgnoreTimeScale = false,  // createCard 吃 TimeScale，時間凍結期間應跟著凍結
                                };
                                // Registering the state marks this card as flying, which lets a
                                // SortCardPool call during the drop take it over instead of
                                // closing its slot.
                                _dropStateMap[cardItem.transform] = newState;
                                // OutQuad starts fast and slows near the dip;
                                // ContinueDroppingCards relies on this curve when it works out the
                                // speed at the moment of interruption.
                                newState.Tween = cardItem.transform.DOLocalMoveY(yEnd, dropTime, false)
                                    .SetEase(Ease.OutQuad)
                                    .OnComplete(() =>
                                    {
                                        try
                                        {
                                            // The newest list decides between rebounding onto the
                                            // slot and dropping the card when the slot was cleared
                                            // mid-fall.
                                            if (_currentCardList[actor.index] != null)
                                            {
                                                // The full fall time becomes the offset, so elapsed
                                                // time measured inside the rebound tween adds onto
                                                // it when the flight is taken over.
                                                newState.TweenOffset = newState.FallTime;
                                                // The rebound duration is read from the field now,
                                                // so a sort that ran during the fall changes it.
                                                newState.ReboundTime = Mathf.Max(ReboundTime, 0.01f);
                                                // yEnd plus exceedY is the slot's own y, so the
                                                // rebound ends exactly on the slot.
                                                newState.Tween = cardItem.transform.DOLocalMoveY(yEnd + exceedY, newState.ReboundTime, false)
                                                    .SetEase(Ease.OutQuad)
                                                    .OnComplete(() =>
                                                    {
                                                        try
                                                        {
                                                            // The index is read before the visual is returned,
                                                            // since the pooled actor may be reused afterwards.
                                                            int actorIndex = actor.index;
                                                            DOTween.Kill(cardItem.transform, false);
                                                            ReturnObject(cardItem.transform);
                                                            if (_currentCardList[actorIndex] != null)
                                                            {
                                                                SetOpenCard(actorIndex, targetPool, actor.CardInfoData);
                                                            }
                                                            else
                                                            {
                                                                targetPool.CloseOneCard(actorIndex);
                                                            }
                                                            // Same last-one rule as in the scale flows: the
                                                            // count is checked before this index is removed.
                                                            if (openCardList.Count == 1)
                                                            {
                                                                if (callback != null)
                                                                {
                                                                    callback();
                                                                }
                                                                isPlayCreateCard = false;
                                                            }

                                                            openCardList.Remove(actor.index);
                                                        }
                                                        catch (System.Exception exception)
                                                        {
                                                            Debug.LogException(exception);
                                                        }
                                                    });
                                            }
                                            else
                                            {
                                                // The slot was emptied during the fall, so the
                                                // visual is reset, returned and the slot closed
                                                // without a rebound.
                                                isPlayCreateCard = false;
                                                CharacterScale innerScale = cardItem.GetComponent<CharacterScale>();
                                                DOTween.Kill(cardItem.transform);
                                                innerScale?.ResetModule();
                                                if (innerScale != null)
                                                    innerScale.OnComplete.RemoveAllListeners();
                                                ReturnObject(cardItem.transform);
                                                targetPool.CloseOneCard(actor.index);
                                                // The emptied slot still counts as landed, so the last card calls back.
                                                if (openCardList.Count == 1)
                                                {
                                                    callback?.Invoke();
                                                }
                                                openCardList.Remove(actor.index);
                                            }
                                        }
                                        catch (System.Exception exception)
                                        {
                                            Debug.LogException(exception);
                                        }
                                    });
                            }
                        }
                        else
                        {
                            isPlayCreateCard = false;
                            DOTween.Kill(cardItem.transform);
                            scale?.ResetModule();
                            scale?.OnComplete.RemoveAllListeners();
                            ReturnObject(cardItem.transform);
                            targetPool.CloseOneCard(actor.index);
                        }
                    }
                }
            }
            // Nothing dropped, so the callback runs at once.
            if (openCardList.Count == 0)
            {
                isPlayCreateCard = false;
                callback?.Invoke();
            }
        }

        /// <summary>
        /// Moves cards between slots: isMoveCardList[k] is a source slot index, and MoveCardList[k]
        /// is the PosID whose slot in cardList is the destination. Cards that are still dropping
        /// are handed over first, then every other source slot is closed and a visual travels from
        /// it to its new slot.
        /// </summary>
        public void SortCardPool(List<int> MoveCardList, List<int> isMoveCardList, List<CardInfo> cardList, GameObject TargetPool, Action callback = null)
        {
            TargetCardPoolCharacter targetPool = TargetPool.GetComponent<TargetCardPoolCharacter>();
            _currentCardList = cardList;
            isResetCardList = false;
            // Replaced before the takeover step, because continued cards add their destination
            // slots to this list too.
            _openCardList = new List<int>();

            isPlaySortCard = true;

            // 向上接續掉落中的剷牌：對每個 MoveCardList[index]（= 剷掉但飛行中牌會落到的新位置），
            // 如果已有 createCard/ChangeCard 飛行中的牌瞄在那個 target，就把它從當前位置繼續下落。
            // 被接續的牌在下方迴圈會被跳過，避免 sort 流程再重複關一次。
            List<int> continuedPosIDs = ContinueDroppingCards(MoveCardList, isMoveCardList, cardList, TargetPool, callback);

            // Pairs are handled from last to first; each source slot is closed before its
            // replacement visual starts.
            for (int index = isMoveCardList.Count - 1; index >= 0; index--)
            {
                // 該 index 的剷牌已被飛行中的牌接續，跳過 sort 流程（CloseOneCard 與新 SetSortCard 都不再呼叫）
                if (continuedPosIDs.Contains(isMoveCardList[index]))
                    continue;

                // The source slot is closed even when no destination is found, so a move with no
                // match only empties the slot.
                targetPool.CloseOneCard(isMoveCardList[index]);
                // Finds the destination slot by matching PosID, skipping empty entries.
                int idx = cardList.FindIndex(data => data != null && data.PosID == MoveCardList[index]);
                // When no card in cardList has the target PosID, the source slot is only closed.
                if (isMoveCardList[index] >= 0 && idx > -1)
                {
                    GameObject cardItem = GetObject();
                    DOTween.Kill(cardItem.transform);
                    cardItem.transform.SetParent(_cardAniActiveList.transform);
                    // The visual starts on the source slot and SetSortCard moves it to the
                    // destination.
                    cardItem.transform.localPosition = TargetPool.transform.GetChild(isMoveCardList[index]).localPosition;
           
                    SetSortCard(cardItem, idx, index, MoveCardList, isMoveCardList, cardList, TargetPool,
                        false, callback);
                }
            }

            // Nothing is in flight, either because no pair had a destination or every continued
            // card was closed, so the callback runs now.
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
        /// 向上接續掉落中的剷牌。對 _cardAniActiveList 裡 createCard/ChangeCard 飛行中的牌，
        /// 若其所在 index 在 isMoveCardList 中（也就是這格的牌要被移到 MoveCardList 對應的新位置），
        /// 就把該牌從當前位置繼續緩動到目標。
        /// 必須在父層 targetPool 關掉該格子之前呼叫。
        ///
        /// 回傳「被續接的牌」對應的 index 清單（isMoveCardList 中的值）。
        /// 呼叫方在迴圈內對這些 index 要：
        ///   - 跳過 targetPool.CloseOneCard（避免新 CanvasGroup 被關掉）
        ///   - 不呼叫 SetSortCard（避免 CloseOneCard 之後立刻復原）
        /// </summary>
        List<int> ContinueDroppingCards(
            List<int> MoveCardList, List<int> isMoveCardList,
            List<CardInfo> cardList, GameObject TargetPool, Action callback)
        {
            // Collects the source slot indices the caller must skip, including cards that are
            // dropped instead of continued.
            List<int> continued = new List<int>();

            if (_cardAniActiveList == null || _cardAniActiveList.transform.childCount == 0)
                return continued;

            // 先快照飛行中的牌（可續接者）。只有記錄在 _dropStateMap 中的牌才會被視為飛行中。
            var flyingList = new List<Transform>();
            // Snapshots the flying children first, because returning and spawning visuals below
            // changes the container's children.
            for (int i = 0; i < _cardAniActiveList.transform.childCount; i++)
            {
                var t = _cardAniActiveList.transform.GetChild(i);
                if (_dropStateMap.ContainsKey(t))
                    flyingList.Add(t);
            }
            if (flyingList.Count == 0)
                return continued;

            TargetCardPoolCharacter targetPool = TargetPool.GetComponent<TargetCardPoolCharacter>();

            // 預先把 MoveCardList 對應的 cardList index 列表打一次，避免每個 flyingCard 都重搜
            List<int> moveIndices = new List<int>(MoveCardList.Count);
            // Destination slot indices of all moves, used to see whether a card staying in place
            // would land on a slot another card is moving into.
            for (int i = 0; i < MoveCardList.Count; i++)
            {
                int found = cardList.FindIndex(data => data != null && data.PosID == MoveCardList[i]);
                if (found > -1) moveIndices.Add(found);
            }

            // 飛行中的牌即將被接續，先結束 create 動畫狀態
            isPlayCreateCard = false;
            isPlaySkillCreateCard = false;

            for (int f = 0; f < flyingList.Count; f++)
            {
                Transform t = flyingList[f];

                // The index the flying card was headed for, written by the flow that launched it.
                int fromIndex = t.GetComponent<CardActor>().index;
                // Position of that slot among the sources, or -1 when the slot is not being moved.
                int moveIndex = isMoveCardList.IndexOf(fromIndex);

                // moveIndex > -1 代表飛行中的牌命中某個即將被剷的位置 → 繼續緩動到新目標
                // moveIndex == -1 代表飛行中的牌原本就站在要倖存的位置 → 目標維持原位
                int toCardIndex = moveIndex > -1
                    ? cardList.FindIndex(data => data != null && data.PosID == MoveCardList[moveIndex])
                    : fromIndex;

                // 目標位置無效 / 已被清空，或原位置已被其他牌佔用 → 飛行中的牌不再繼續，直接處理掉並關掉父層格子
                bool shouldClose =
                    toCardIndex < 0 || toCardIndex >= cardList.Count ||
                    cardList[toCardIndex] == null ||
                    (moveIndex < 0 && moveIndices.Contains(fromIndex));

                DropState state = _dropStateMap[t];

                // 續接速度基準沿用原本記錄的下落基準
                float baseFallTime = state.BaseFallTime;
                float baseAvgSpeed = state.BaseAvgSpeed;

                // With a live tween this is time into the current tween; otherwise the flight is
                // treated as finished, fall plus rebound.
                float elapsed = state.Tween != null && state.Tween.IsActive()
                    ? state.Tween.Elapsed(false)
                    : (state.FallTime + state.ReboundTime);
                // Create drops run fall and rebound as two tweens with TweenOffset carrying the
                // fall time; sort moves run one sequence with an offset of zero. Either way this
                // is the time since the flight began.
                float continueTime = state.TweenOffset + elapsed;

                DropContinue cont = new DropContinue
                {
                    IsSameTarget       = toCardIndex == fromIndex,
                    ReboundTime        = state.ReboundTime,
                    BaseFallTime       = baseFallTime,
                    BaseAvgSpeed       = baseAvgSpeed,
                    IgnoreTimeScale    = state.IgnoreTimeScale
                };

                if (state.FallTime > 0f && continueTime < state.FallTime)
                {
                    float normalizedT = continueTime / state.FallTime;
                    // This is the OutQuad speed: it starts at 2·D/T and falls linearly to zero.
                    // For D 875, T 0.5 and 0.2 s in, t is 0.4, so the speed is 3500 × 0.6 = 2100.
                    cont.Speed = 2f * state.FallDistance / state.FallTime * (1f - normalizedT);
                }
                else
                {
                    cont.IsRebounding = true;
                    // For example, a fall of 0.5 s, a rebound of 0.15 s and 0.55 s elapsed leave
                    // 0.1 s of rebound.
                    cont.ReboundRemainTime = state.ReboundTime - (continueTime - state.FallTime);
                }

                Vector3 localPos = t.localPosition;

                // 注意：此時仍在父層目標格子被關閉之前，必須在 DOKill 之前讀當前座標
                DOTween.Kill(t);
                CharacterScale scale = t.GetComponent<CharacterScale>();
                scale?.ResetModule();
                scale?.OnComplete.RemoveAllListeners();
                // Returning the visual also drops its entry from _dropStateMap, so the stale state
                // cannot be taken over again.
                ReturnObject(t);

                if (moveIndex > -1)
                {
                    // Recorded even when the card is closed below, so the caller neither closes
                    // the slot again nor starts a second visual for it.
                    continued.Add(fromIndex);
                }

                if (shouldClose)
                {
                    // 目標本就不該存在，直接關掉父層格子
                    targetPool.CloseOneCard(fromIndex);
                    continue;
                }

                // 保持視覺：立即從 pool 取一張新牌承接舊位置
                GameObject cardItem = GetObject();
                DOTween.Kill(cardItem.transform);
                cardItem.transform.SetParent(_cardAniActiveList.transform);
                cardItem.transform.localPosition = localPos;
                // isCardCreating makes SetSortCard use GameData's drop durations and the
                // continuation snapshot rather than the plain sort timing.
                SetSortCard(cardItem, toCardIndex, moveIndex, MoveCardList, isMoveCardList, cardList, TargetPool,
                    isCardCreating: true, callback: callback, cont: cont);
            }

            return continued;
        }

   

        /// <summary>
        /// Stops every card animation at once: all flags are cleared, completion handlers are muted
        /// through isResetCardList, and every visual is returned to the pool without opening or
        /// closing any slot.
        /// </summary>
        public void ResetCardList()
        {
            int index = 0;
            isPlaySortCard = false;
            isPlayCreateCard = false;
            isResetCardList = true;
            isPlaySkillCreateCard = false;
            StopAllCoroutines();
            _openCardList = new List<int>();
            // Each pass reads child 0, since index is never advanced; the loop ends once the
            // container has no children.
            while (_cardAniActiveList.transform.childCount > 0)
            {
                {
                    Transform t = _cardAniActiveList.transform.GetChild(index);
                    DOTween.Kill(t);
                    CharacterScale scale = t.gameObject.GetComponent<CharacterScale>();
                    scale?.ResetModule();
                    if (scale != null) scale.OnComplete.RemoveAllListeners();
                    ReturnObject(t);
                }
            }
        }

        /// <summary>
        /// Settles every non-flying visual, such as the scale-ins, straight to its final state:
        /// each is returned and its slot is opened or closed from cardList without waiting for the
        /// animation.
        /// </summary>
        public void FinishInPlaceCardAni(List<CardInfo> cardList, GameObject TargetPool)
        {
            if (_cardAniActiveList == null || _cardAniActiveList.transform.childCount == 0)
                return;

            TargetCardPoolCharacter targetPool = TargetPool.GetComponent<TargetCardPoolCharacter>();

            // 由後往前遍歷，注意 Despawn / 父層關格子會改變 sibling index
            for (int i = _cardAniActiveList.transform.childCount - 1; i >= 0; i--)
            {
                Transform t = _cardAniActiveList.transform.GetChild(i);

                // 身上有 _dropStateMap 的是「飛行中」牌，不在這次 in-place 結算範圍
                if (_dropStateMap.ContainsKey(t))
                    continue;

                // Read before the visual is returned, because the pooled actor may be reused after
                // that.
                int cardIndex = t.GetComponent<CardActor>().index;

                DOTween.Kill(t);
                CharacterScale scale = t.gameObject.GetComponent<CharacterScale>();
                scale?.ResetModule();
                if (scale != null) scale.OnComplete.RemoveAllListeners();

                ReturnObject(t);

                isPlaySkillCreateCard = false;

                // 直接依 cardList 開牌或關格
                if (cardList != null && cardIndex >= 0 && cardIndex < cardList.Count)
                {
                    if (cardList[cardIndex] != null)
                    {
                        SetOpenCard(cardIndex, targetPool, cardList[cardIndex]);
                    }
                    else
                    {
                        targetPool.CloseOneCard(cardIndex);
                    }
                }
            }
        }
        private void SetOpenCard(int index, TargetCardPoolCharacter TargetPool, CardInfo card)
        {
            TargetPool.SetCard(index, card);
        }

        /// <summary>
        /// Spawns a visual and kills any tween left on its transform from earlier use.
        /// </summary>
        private GameObject GetObject()
        {
            GameObject go = _cardItemPool.Spawn(true).gameObject;
            DOTween.Kill(go.transform);
            return go;
        }

        /// <summary>
        /// Every visual leaves through here, so the selection overlay is hidden and the drop state
        /// removed before the object is back in the pool.
        /// </summary>
        private void ReturnObject(Transform trans)
        {
            CardActor actor = trans.GetComponent<CardActor>();
            if (actor != null && actor.selectCardActor != null)
            {
                actor.selectCardActor.Hide();
            }
            _dropStateMap.Remove(trans); // 歸池時必須一起清，避免 stale Tween 照常跑 callback
            DOTween.Kill(trans);
            _cardItemPool.Despawn(actor);
        }

        /// <summary>
        /// Resets the movement module and drops its listeners before pooling, so a reused object
        /// does not carry this flow's handler.
        /// </summary>
        void OnMovementComplete(Character character)
        {
            CharacterMovement movement = character.GetComponent<CharacterMovement>();
            movement?.ResetModule();
            if (movement != null) movement.OnComplete.RemoveAllListeners();
            ReturnObject(character.transform);
        }

        /// <summary>
        /// First step of every scale-in completion; clearing the listeners stops a reused visual
        /// from running an older flow's handler when it scales again.
        /// </summary>
        void OnScaleComplete(Character character)
        {
            CharacterScale scale = character.GetComponent<CharacterScale>();
            scale?.ResetModule();
            if (scale != null) scale.OnComplete.RemoveAllListeners();
            ReturnObject(character.transform);
        }

        /// <summary>
        /// Configures the visual for slot currentIndex, registers it as pending, and plays one
        /// sequence: an optional fall to exceedY below the slot, then a rebound onto it. On
        /// completion it opens the slot and counts down. The index parameter is not read in this
        /// body.
        /// </summary>
        private async void SetSortCard(GameObject cardItem, int currentIndex, int index, List<int> MoveCardList,
            List<int> isMoveCardList, List<CardInfo> cardList, GameObject TargetPool, bool isCardCreating = false,
            Action callback = null, DropContinue cont = null)
        {
            CardActor actor = cardItem.GetComponent<CardActor>();
            TargetCardPoolCharacter targetPool = TargetPool.GetComponent<TargetCardPoolCharacter>();
            actor.index = currentIndex;
            actor.isSelf = false;
            // currentIndex must be inside cardList; both callers pass an index found by FindIndex
            // or a checked one.
            actor.CardInfoData = cardList[currentIndex];
            actor.SetCardAttributes(cardList[currentIndex], false, false);
            actor.SetGrayColor(false);
            if (cardList[currentIndex] != null)
            {
                CheckHide(cardList[currentIndex].PosID, actor);
            }
            float dropTime = selectDropTime;
            // This writes the shared field, which later PlayCreateCardAni rebounds also read.
            ReboundTime = GameData.Inst.selectDoneDropTime[1];
            if (isCardCreating)
            {
                dropTime = Mathf.Max(GameData.Inst.dropDuration[0], 0.01f);
                ReboundTime = Mathf.Max(GameData.Inst.dropDuration[1], 0.01f);
            }
            // 同一 index 不能重複 Add，否則 OnComplete 的 _openCardList.Count == 1 判定永不成立。
            if (!_openCardList.Contains(currentIndex))
                _openCardList.Add(currentIndex);
            float clampedDropTime = Mathf.Max(dropTime, 0.01f);
            // Only animates when currentIndex names an existing slot child of TargetPool.
            if (currentIndex >= 0 && currentIndex < TargetPool.transform.childCount)
            {
                Transform posTarget = TargetPool.transform.GetChild(currentIndex);
                float targetPosY = posTarget.localPosition.y;
                float dipY = targetPosY - exceedY;
                DOTween.Kill(cardItem.transform);

                if (_currentCardList[currentIndex] != null)
                {
                    cardItem.gameObject.SetActive(true);
                    cardItem.transform.localScale = new Vector3(1, 1, 1);
                    // The visual keeps its current height and snaps to the destination column, so
                    // the fall is vertical.
                    cardItem.transform.localPosition = new Vector3(posTarget.localPosition.x, cardItem.transform.localPosition.y);
                }
                else
                {
                    cardItem.gameObject.SetActive(true);
                    // A slot cleared in the newest list gets an invisible visual that still runs
                    // the timing.
                    cardItem.transform.localScale = new Vector3(0, 0, 0);
                }

                float startY = cardItem.transform.localPosition.y;

                // 接續模式（cont != null）：依 IsRebounding / IsSameTarget 決定落體或只做回彈段，
                // 並沿用記錄到的 Base 速度，讓落體/回彈視覺銜接連續一致。
                float effectiveFallTime = clampedDropTime;
                float effectiveReboundTime = Mathf.Max(ReboundTime, 0.01f);
                bool hasFall = true;
                bool effectiveIgnoreTimeScale = true;
                float effectiveBaseFallTime = clampedDropTime;
                // This is the average fall speed for a fresh drop. For example, startY 760 and a
                // slot at y -100 give dipY -115 and a distance of 875. Over 0.5 s that is 1750
                // per second. The 1-unit floor keeps the speed positive when the card already sits
                // at or below the target.
                float effectiveBaseAvgSpeed = Mathf.Max(startY - dipY, 1f) / clampedDropTime;
                if (cont != null)
                {
                    effectiveBaseFallTime = Mathf.Max(cont.BaseFallTime, 0.01f);
                    effectiveBaseAvgSpeed = cont.BaseAvgSpeed;
                    effectiveIgnoreTimeScale = cont.IgnoreTimeScale;
                    effectiveReboundTime = Mathf.Max(cont.ReboundTime, 0.01f);
                    // Taken over mid-rebound with the same destination, so only the remaining
                    // rebound is played, with no new fall.
                    if (cont.IsRebounding && cont.IsSameTarget)
                    {
                        // 中斷發生在著地回彈段 + 同目標 → 用剩餘回彈時間繼續
                        hasFall = false;
                        effectiveReboundTime = Mathf.Max(cont.ReboundRemainTime, 0.01f);
                    }
                    else
                    {
                        // 落體段 → 落體秒數 = 2 * 總落體距離 / 續接速度，上限為 Base 落體秒數
                        float totalFallDistance = startY - dipY;
                        // A card that was rebounding but now changes slot uses the base average
                        // speed, because its rebound speed does not carry over to a new fall.
                        float continueSpeed = cont.IsRebounding ? cont.BaseAvgSpeed : cont.Speed;
                        if (totalFallDistance <= 0f)
                        {
                            effectiveFallTime = 0.01f;
                        }
                        else if (continueSpeed > 0.01f)
                        {
                            effectiveFallTime = Mathf.Clamp(
                                2f * totalFallDistance / continueSpeed,
                                0.01f,
                                effectiveBaseFallTime);
                        }
                        else
                        {
                            effectiveFallTime = effectiveBaseFallTime;
                        }
                    }
                }

                // When only a rebound plays, fall distance and time are zero, so a later takeover
                // treats it as already rebounding.
                DropState newState = new DropState
                {
                    FallDistance    = hasFall ? (startY - dipY) : 0f,
                    FallTime        = hasFall ? effectiveFallTime : 0f,
                    ReboundTime     = effectiveReboundTime,
                    BaseFallTime    = effectiveBaseFallTime,
                    BaseAvgSpeed    = effectiveBaseAvgSpeed,
                    IgnoreTimeScale = effectiveIgnoreTimeScale,
                };

                // Targeting the transform lets every DOTween.Kill(transform) in this class stop
                // the sequence. Fresh sort moves ignore time scale, while continued create drops
                // keep the drop's setting.
                Sequence seq = DOTween.Sequence()
                    .SetTarget(cardItem.transform)
                    .SetAutoKill(true)
                    .SetUpdate(UpdateType.Normal, effectiveIgnoreTimeScale)
                    .SetLink(cardItem, LinkBehaviour.PlayOnEnable)
                    .SetEase(Ease.Linear);

                if (hasFall)
                {
                    seq.Append(cardItem.transform
                        .DOLocalMove(new Vector3(posTarget.localPosition.x, dipY, 0f), effectiveFallTime, false)
                        .SetEase(Ease.OutQuad));
                }

                seq.Append(cardItem.transform
                        .DOLocalMove(new Vector3(posTarget.localPosition.x, targetPosY, 0f), effectiveReboundTime, false)
                        .SetEase(Ease.OutQuad))
                    .OnComplete(() =>
                    {
                        // After ResetCardList the handler leaves the slot and the counter
                        // untouched.
                        if (isResetCardList)
                        {
                            return;
                        }

                        actor.index = currentIndex;
                        // Taken before the visual is returned, so it can be removed afterwards.
                        int removeIndex = _openCardList.IndexOf(currentIndex);
                        if (_currentCardList[currentIndex] != null)
                        {
                            actor.CardInfoData = _currentCardList[currentIndex];
                            SetOpenCard(currentIndex, targetPool, actor.CardInfoData);
                        }
                        ReturnObject(cardItem.transform);
                        // The last move to finish runs the callback and then reapplies the
                        // matching-card colours when a card is selected.
                        if (_openCardList.Count == 1)
                        {
                            isPlaySortCard = false;

                            callback?.Invoke();
                            if (GameData.Inst.SelectCardIndex > -1)
                            {
                                targetPool.ResetCardColor();
                                targetPool.SetSameCardColor(GameData.Inst.SelectCardIndex);
                            }
                        }
                        // The index may already be gone, for example after _openCardList was
                        // replaced by a newer sort, so it is removed only when still present.
                        if (removeIndex >= 0 && removeIndex < _openCardList.Count)
                        {
                            _openCardList.RemoveAt(removeIndex);
                        }
                    })
                    .OnKill(() =>
                    {
                        // 中斷情境，不解綁 callback / 計數；交給續接或下次流程自行清理
                        return;
                    });

                // The state is stored before Play, so a takeover can read it as soon as the
                // sequence starts.
                newState.Tween = seq;
                _dropStateMap[cardItem.transform] = newState;

                seq.Play();
            }
        }


        /// <summary>
        /// PosIDs 0-3, 4-7, 8-11 and 12-15 follow hide flags 0 to 3; any other PosID leaves the
        /// card's visibility as it is.
        /// </summary>
        private void CheckHide(int posID, CardActor cardActor)
        {
            switch (posID)
            {
                case 0:
                case 1:
                case 2:
                case 3:

                    if (_hideLayer0)
                    {
                        cardActor.HideCard();
                    }
                    else
                    {
                        cardActor.ShowCard();
                    }
                    break;
                case 4:
                case 5:
                case 6:
                case 7:
                    if (_hideLayer1)
                    {
                        cardActor.HideCard();
                    }
                    else
                    {
                        cardActor.ShowCard();
                    }
                    break;
                case 8:
                case 9:
                case 10:
                case 11:
                    if (_hideLayer2)
                    {
                        cardActor.HideCard();
                    }
                    else
                    {
                        cardActor.ShowCard();
                    }
                    break;
                case 12:
                case 13:
                case 14:
                case 15:
                    if (_hideLayer3)
                    {
                        cardActor.HideCard();
                    }
                    else
                    {
                        cardActor.ShowCard();
                    }
                    break;
            }
        }
    }
}
