using System;
using System.Collections.Generic;
using UnityEngine;

namespace Utility
{
    /// <summary>
    /// 元件物件池：由樣板預先建立 initialSize 個（隱藏），Spawn 取出並顯示、不夠就再建，Despawn 隱藏放回。
    /// </summary>
    public class ObjectPool<T> where T : Component
    {
        private readonly GameObject _prefab;
        private readonly Transform _parent;
        private readonly string _name;
        private readonly Action<T> _onCreate;
        private readonly Stack<T> _free = new Stack<T>();

        /// <param name="activeOnCreate">預先建立的物件是否保持顯示</param>
        public ObjectPool(GameObject prefab, int initialSize, bool activeOnCreate, Transform parent, string name = null, Action<T> onCreate = null)
        {
            _prefab = prefab;
            _parent = parent;
            _name = name;
            _onCreate = onCreate;
            for (int i = 0; i < initialSize; i++)
            {
                var item = Create();
                item.gameObject.SetActive(activeOnCreate);
                _free.Push(item);
            }
        }

        /// <param name="asLastSibling">取出後移到同層最後</param>
        public T Spawn(bool asLastSibling = false)
        {
            T item = null;
            while (_free.Count > 0 && item == null)
            {
                item = _free.Pop();
            }
            if (item == null)
            {
                item = Create();
            }
            item.gameObject.SetActive(true);
            if (asLastSibling)
            {
                item.transform.SetAsLastSibling();
            }
            return item;
        }

        public void Despawn(T item)
        {
            if (item == null || _free.Contains(item)) return;
            item.gameObject.SetActive(false);
            item.transform.SetParent(_parent, false);
            _free.Push(item);
        }

        private T Create()
        {
            var go = UnityEngine.Object.Instantiate(_prefab, _parent);
            if (!string.IsNullOrEmpty(_name)) go.name = _name;
            var item = go.GetComponent<T>();
            if (item == null) item = go.AddComponent<T>();
            _onCreate?.Invoke(item);
            return item;
        }
    }
}
