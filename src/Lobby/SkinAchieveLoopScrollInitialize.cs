/*
 * Feeds a LoopScrollRectMulti with achievement cards laid out two per row, in an owned section
 * above an unowned section, with a header row before each non-empty section. Initialize must run
 * first: it builds the pools and registers this component as the scroll view's prefab source, data
 * source and size helper. SetListBank then reorders the items into _flat, rebuilds _rows as spans
 * over _flat, and refills the view. The scroll view's callbacks all work by row index into _rows,
 * so _flat and _rows are always rebuilt together.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utility;
using Utility.Other;

namespace Lobby
{
    public class SkinAchieveLoopScrollInitialize : MonoBehaviour, LoopScrollPrefabSource, LoopScrollMultiDataSource,
        LoopScrollSizeHelper
    {
        public GameObject InboxItem;
        public GameObject SectionHeaderItem;
        public Transform ItemSpawnTarget;

        /// <summary>
        /// Cards per row; the last row of a section holds the remainder, so it can have fewer.
        /// </summary>
        private const int ItemsPerRow = 2;
        /// <summary>
        /// Fixed heights that GetItemsSize adds up for card rows and header rows, so row sizes come
        /// from these constants rather than from spawned cells.
        /// </summary>
        public const float CardRowHeight = 724f;
        public const float HeaderRowHeight = 126f;

        private LoopScrollRectMulti _loopScrollRect;
        private ObjectPool<AchievementSkinRowActor> _rowPool;
        private ObjectPool<AchievementTextureSectionHeaderActor> _headerPool;

        /// <summary>
        /// All non-null items reordered so owned ones come first; each RowSpan's Start and Count
        /// index into this list.
        /// </summary>
        private readonly List<AchieveItemInfo> _flat = new();
        /// <summary>
        /// One entry per scroll row, headers included; its count becomes the scroll view's
        /// totalCount.
        /// </summary>
        private readonly List<RowSpan> _rows = new();
        /// <summary>
        /// Reused for every card row: ProvideData clears and refills it, so its contents hold only
        /// until the next call.
        /// </summary>
        private readonly List<AchieveItemInfo> _rowBuffer = new(ItemsPerRow);

        /// <summary>分兩區：已解鎖（上）與未解鎖（下）。IsHeader 為 true 的列代表該區的標題列。</summary>
        private struct RowSpan
        {
            public bool IsHeader;
            public bool Owned;
            public int Start;
            public int Count;
        }

        public void Initialize()
        {
            if (ItemSpawnTarget == null)
            {
                ItemSpawnTarget = transform;
            }

            _rowPool = new ObjectPool<AchievementSkinRowActor>(InboxItem, 4, false, ItemSpawnTarget);
            // Without a header prefab _headerPool stays null, so GetObject gives header rows a
            // card-row cell and ProvideData logs an error for them.
            if (SectionHeaderItem != null)
            {
                _headerPool = new ObjectPool<AchievementTextureSectionHeaderActor>(SectionHeaderItem, 2, false,
                    ItemSpawnTarget);
            }

            _loopScrollRect = GetComponent<LoopScrollRectMulti>();
            _loopScrollRect.prefabSource = this;
            _loopScrollRect.dataSource = this;
            _loopScrollRect.sizeHelper = this;
            // Starts with zero rows, so the list shows nothing until SetListBank supplies data.
            _loopScrollRect.totalCount = 0;
            _loopScrollRect.RefillCells(0);
        }

        /// <summary>傳入全部項目，依解鎖狀態分組：已解鎖在前、未解鎖在後。</summary>
        public void SetListBank(List<AchieveItemInfo> data)
        {
            _flat.Clear();
            int ownedCount = 0;
            if (data != null)
            {
                // Two passes keep the input order inside each group. Example: [A owned, B missing,
                // C owned] gives _flat [A, C, B], ownedCount 2, missingCount 1. A null list or
                // null entries add nothing.
                for (int i = 0; i < data.Count; i++)
                {
                    if (data[i] != null && IsOwned(data[i]))
                    {
                        _flat.Add(data[i]);
                    }
                }

                ownedCount = _flat.Count;
                for (int i = 0; i < data.Count; i++)
                {
                    if (data[i] != null && !IsOwned(data[i]))
                    {
                        _flat.Add(data[i]);
                    }
                }
            }

            BuildRows(ownedCount, _flat.Count - ownedCount);
            RefillData();
        }

        /// <summary>
        /// Owned only when a positive target is reached: achieved 5, current 5 is owned;
        /// achievedQuantity 0 is never owned, so such items go to the lower section.
        /// </summary>
        private static bool IsOwned(AchieveItemInfo info)
        {
            return info.achievedQuantity > 0 && info.currentQuantity >= info.achievedQuantity;
        }

        private bool IsHeaderRow(int index)
        {
            return index >= 0 && index < _rows.Count && _rows[index].IsHeader;
        }

        private void BuildRows(int ownedCount, int missingCount)
        {
            _rows.Clear();
            AddSection(true, 0, ownedCount);
            AddSection(false, ownedCount, missingCount);
        }

        private void AddSection(bool owned, int start, int count)
        {
            if (count <= 0)
            {
                return;
            }

            _rows.Add(new RowSpan { IsHeader = true, Owned = owned });
            // An empty section adds no header. Example with start 3 and count 5: one header row,
            // then rows covering items 3–4, 5–6 and 7, four rows in all.
            for (int i = 0; i < count; i += ItemsPerRow)
            {
                _rows.Add(new RowSpan
                {
                    Owned = owned,
                    Start = start + i,
                    Count = Mathf.Min(ItemsPerRow, count - i),
                });
            }
        }

        public GameObject GetObject(int index)
        {
            if (IsHeaderRow(index) && _headerPool != null)
            {
                var header = _headerPool.Spawn();
                ScrollFadeController.ApplyTo(_loopScrollRect.viewport, header);
                return header.gameObject;
            }

            return _rowPool.Spawn().gameObject;
        }

        public void ProvideData(Transform transform, int rowIndex)
        {
            if (rowIndex < 0 || rowIndex >= _rows.Count)
            {
                return;
            }

            var row = _rows[rowIndex];
            if (row.IsHeader)
            {
                var header = transform.GetComponent<AchievementTextureSectionHeaderActor>();
                if (header == null)
                {
                    Debug.LogError($"[Achievement] 外觀 row {rowIndex} 是標題列，但拿到的 cell 不是 AchievementTextureSectionHeader");
                    return;
                }

                header.ConfigureCell(row.Owned);
                return;
            }

            var cell = transform.GetComponent<AchievementSkinRowActor>();
            if (cell == null)
            {
                Debug.LogError($"[Achievement] 外觀 row {rowIndex} 是卡片列，但拿到的 cell 不是 AchievementSkinRow");
                return;
            }

            _rowBuffer.Clear();
            for (int i = row.Start; i < row.Start + row.Count; i++)
            {
                _rowBuffer.Add(_flat[i]);
            }

            cell.ConfigureCell(_loopScrollRect, _rowBuffer);
        }

        public void ReturnObject(Transform trans)
        {
            // The header component is checked first so each cell goes back to the pool that
            // spawned it; a transform with neither component is not despawned.
            var header = trans.GetComponent<AchievementTextureSectionHeaderActor>();
            if (header != null)
            {
                _headerPool?.Despawn(header);
                return;
            }

            var cell = trans.GetComponent<AchievementSkinRowActor>();
            if (cell != null)
            {
                _rowPool.Despawn(cell);
            }
        }

        public float GetItemsSize(int itemStart, int itemEnd)
        {
            float result = 0f;
            // Sums heights over the half-open range [itemStart, itemEnd), clamped to existing
            // rows. Example: rows [header, card, card] with (0, 3) give 126 + 724 + 724 = 1574.
            int end = Mathf.Min(itemEnd, _rows.Count);
            int start = Mathf.Max(0, itemStart);
            for (int i = start; i < end; i++)
            {
                result += _rows[i].IsHeader ? HeaderRowHeight : CardRowHeight;
            }

            return result;
        }

        public void RefillData()
        {
            _loopScrollRect.totalCount = _rows.Count;
            _loopScrollRect.RefillCells();
        }

        /// <summary>
        /// Same count update, but RefreshCells re-provides data to the cells already shown instead
        /// of refilling them.
        /// </summary>
        public void RefrashData()
        {
            _loopScrollRect.totalCount = _rows.Count;
            _loopScrollRect.RefreshCells();
        }
    }
}
