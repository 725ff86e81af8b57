// Stand-in for the LoopScrollRect package (its types live in UnityEngine.UI): LoopScrollRectBase and its vertical
// and multi variants over the UI ScrollRect. Nothing is recycled while scrolling: RefillCells and
// RefreshCells keep one cell per index under content, taken from prefabSource and filled by the data source.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public interface LoopScrollPrefabSource
    {
        GameObject GetObject(int index);
        void ReturnObject(Transform trans);
    }

    public interface LoopScrollDataSource
    {
        void ProvideData(Transform transform, int idx);
    }

    public interface LoopScrollMultiDataSource
    {
        void ProvideData(Transform transform, int index);
    }

    public interface LoopScrollSizeHelper
    {
        float GetItemsSize(int itemStart, int itemEnd);
    }

    public abstract class LoopScrollRectBase : ScrollRect
    {
        public int totalCount;
        public LoopScrollPrefabSource prefabSource;
        /// <summary>
        /// Never read in this stub; LoopScrollRect uses it to size the content for cells it has not
        /// built.
        /// </summary>
        public LoopScrollSizeHelper sizeHelper;
        public bool reverseDirection;

        // 目前的 cell，依 index 排列
        List<Transform> cells = new List<Transform>();

        Transform Parent => content != null ? (Transform)content : transform;

        protected abstract void ProvideData(Transform transform, int index);

        /// <summary>收回全部 cell 後依 totalCount 重建，並捲到 startItem。</summary>
        public void RefillCells(int startItem = 0, float contentOffset = 0f)
        {
            // contentOffset is ignored here; in LoopScrollRect it shifts the content past
            // startItem.
            ReturnAll();
            Sync();
            ScrollToIndex(startItem);
        }

        /// <summary>保留現有 cell 重新填資料，多的收回、少的補上。</summary>
        public void RefreshCells() => Sync();

        void ScrollToIndex(int index)
        {
            // Scrolls in proportion instead of placing the item at the edge. For example, index 5
            // of 11 cells gives t = 0.5, the middle of the range.
            float t = totalCount > 1 ? Mathf.Clamp01((float)index / (totalCount - 1)) : 0f;
            if (vertical) verticalNormalizedPosition = reverseDirection ? t : 1f - t;
            if (horizontal) horizontalNormalizedPosition = reverseDirection ? 1f - t : t;
        }

        void ReturnAll()
        {
            for (int i = cells.Count - 1; i >= 0; i--)
                if (cells[i] != null) prefabSource?.ReturnObject(cells[i]);
            cells.Clear();
        }

        void Sync()
        {
            cells.RemoveAll(c => c == null);
            int count = Math.Max(0, totalCount);
            while (cells.Count > count)
            {
                var last = cells[cells.Count - 1];
                cells.RemoveAt(cells.Count - 1);
                prefabSource?.ReturnObject(last);
            }
            for (int i = 0; i < count; i++)
            {
                if (i >= cells.Count)
                {
                    var go = prefabSource?.GetObject(i);
                    if (go == null) return;
                    go.transform.SetParent(Parent, false);
                    go.transform.SetAsLastSibling();
                    cells.Add(go.transform);
                }
                ProvideData(cells[i], i);
            }
        }
    }

    public abstract class LoopScrollRect : LoopScrollRectBase
    {
        public LoopScrollDataSource dataSource;
        protected override void ProvideData(Transform transform, int index) => dataSource?.ProvideData(transform, index);
    }

    public abstract class LoopScrollRectMulti : LoopScrollRectBase
    {
        public LoopScrollMultiDataSource dataSource;
        protected override void ProvideData(Transform transform, int index) => dataSource?.ProvideData(transform, index);
    }

    public class LoopVerticalScrollRect : LoopScrollRect { }
    public class LoopVerticalScrollRectMulti : LoopScrollRectMulti { }
}
