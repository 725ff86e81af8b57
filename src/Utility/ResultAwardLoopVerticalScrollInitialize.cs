/*
 * Feeds a LoopScrollRect with pooled award item cells: the scroll rect asks GetObject for a cell,
 * ProvideData fills it from infoListBank by index, and ReturnObject hands it back to the pool.
 * Initialize must run first, because it builds the pool and the bank and registers this component
 * as both sources. SetListBank then swaps in new data and rebuilds the cells.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utility.Other;

namespace Utility
{
    public class ResultAwardLoopVerticalScrollInitialize : MonoBehaviour, LoopScrollPrefabSource, LoopScrollDataSource
    {
        private LoopScrollRect _loopScrollRect;
        private ObjectPool<QUAMEDOR.ResultAwardItem> _infoItemPool;
        [SerializeField] private GameObject _inboxItem;
        [SerializeField] private Transform _itemSpawnTarget;
        public ListBank<QUAMEDOR.ResultAwardItemData> infoListBank;
        private List<QUAMEDOR.ResultAwardItemData> _infoList = new();

        private const int POOL_INITIAL_SIZE = 10;

        #region Callback
        
        public Action<Transform> DeleteCallBack;
        public Action<Transform> AwardGetCallBack;
        public Action<int, int> CurrentIndexCallBack;

        #endregion
        /// <summary>
        /// Calling this again replaces the pool, the bank and the list, which drops any data set
        /// earlier.
        /// </summary>
        public void Initialize()
        {
            if (_itemSpawnTarget == null)
            {
                _itemSpawnTarget = transform;
            }
            
            // The pool starts with 10 items parented under the spawn target, and OnCreateItem runs
            // InitializeUI on items the pool creates.
            _infoItemPool = new ObjectPool<QUAMEDOR.ResultAwardItem>(_inboxItem, POOL_INITIAL_SIZE,
                false, _itemSpawnTarget, onCreate:OnCreateItem);
            
            infoListBank = new ListBank<QUAMEDOR.ResultAwardItemData>();
            _infoList = new List<QUAMEDOR.ResultAwardItemData>();
            _loopScrollRect = GetComponent<LoopScrollRect>();
            _loopScrollRect.prefabSource = this;
            _loopScrollRect.dataSource = this;
            _loopScrollRect.totalCount = infoListBank.GetListLength();
            _loopScrollRect.RefillCells();
        }
        public void SetListBank(List<QUAMEDOR.ResultAwardItemData> data)
        {
            infoListBank.SetListBankDatas(data);
            RefillData();
        }
        /// <summary>
        /// The index is ignored: every cell is the same prefab, taken from the pool.
        /// </summary>
        public GameObject GetObject(int index)
        {
            return _infoItemPool.Spawn().gameObject;
        }
        public void ProvideData(Transform transform, int idx)
        {
            var item = transform.GetComponent<QUAMEDOR.ResultAwardItem>();
            var itemData = infoListBank.GetListBankData(idx);
            var rectTransform =  item.GetComponent<RectTransform>();
            // A cell left at zero scale would be invisible, so it is restored to full size; any
            // other scale is kept.
            if (rectTransform.localScale == Vector3.zero)
                rectTransform.localScale = Vector3.one;
            item.SetData(itemData);
        }
        public void ReturnObject(Transform trans)
        {
            var item = trans.GetComponent<QUAMEDOR.ResultAwardItem>();
            _infoItemPool.Despawn(item);
        }

        public void RefillData()
        {
            _loopScrollRect.totalCount = infoListBank.GetListLength();
            _loopScrollRect.RefillCells();
        }

        public void RefreshData()
        {
            _loopScrollRect.totalCount = infoListBank.GetListLength();
            _loopScrollRect.RefreshCells();
        }

        private void OnCreateItem(QUAMEDOR.ResultAwardItem item)
        {
            item.InitializeUI();
        }
    }
}
