/*
 * Holds the list a scroll view reads by index; a null list becomes empty, and an index outside
 * 0..Count-1 yields the type's default instead of throwing.
 */
using System.Collections.Generic;

namespace Utility.Other
{
    /// <summary>
    /// 列表資料庫（LoopScrollRect 的資料來源）
    /// </summary>
    public class ListBank<T>
    {
        private List<T> _datas = new List<T>();

        public void SetListBankDatas(List<T> datas)
        {
            _datas = datas ?? new List<T>();
        }

        public int GetListLength()
        {
            return _datas.Count;
        }

        public T GetListBankData(int idx)
        {
            return idx >= 0 && idx < _datas.Count ? _datas[idx] : default;
        }
    }
}
