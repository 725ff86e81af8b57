/*
 * Reuses instances of a prefab component. The constructor pre-creates initialSize copies and parks
 * them inactive under the parent. Spawn pops a free one, or creates one when none is left, and
 * sets its active state. Despawn deactivates an item, reparents it and pushes it back. Every new
 * instance is renamed and passed to the optional onCreate callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Utility.Other
{
    /// <summary>
    /// 物件池：預先建立 initialSize 個放在 parent 底下（隱藏），Spawn 取出並顯示，Despawn 收回 parent 並隱藏
    /// </summary>
    public class ObjectPool<T> where T : Component
    {
        private readonly GameObject _prefab;
        private readonly Transform _parent;
        private readonly string _name;
        private readonly bool _worldPositionStays;
        private readonly Action<T> _onCreate;
        private readonly Stack<T> _free = new Stack<T>();

        public ObjectPool(GameObject prefab, int initialSize, bool worldPositionStays, Transform parent, string name = null, Action<T> onCreate = null)
        {
            _prefab = prefab;
            _parent = parent;
            _name = string.IsNullOrEmpty(name) ? prefab.name : name;
            _worldPositionStays = worldPositionStays;
            _onCreate = onCreate;
            for (int i = 0; i < initialSize; i++)
            {
                Despawn(Create());
            }
        }

        private T Create()
        {
            var go = Object.Instantiate(_prefab, _parent);
            go.name = _name;
            var item = go.GetComponent<T>();
            _onCreate?.Invoke(item);
            return item;
        }

        public T Spawn(bool active = true)
        {
            T item = null;
            // Popped entries that Unity reports as null, such as destroyed objects, are skipped
            // until a live one is found or the stack is empty.
            while (item == null && _free.Count > 0)
            {
                item = _free.Pop();
            }
            if (item == null)
            {
                item = Create();
            }
            item.gameObject.SetActive(active);
            return item;
        }

        /// <summary>
        /// 收回：移回池的 parent 並隱藏
        /// </summary>
        public void Despawn(T item)
        {
            if (item == null) return;
            item.gameObject.SetActive(false);
            item.transform.SetParent(_parent, _worldPositionStays);
            // Contains keeps a repeated Despawn from pushing the same instance twice, which would
            // hand it out to two Spawn calls.
            if (!_free.Contains(item)) _free.Push(item);
        }
    }
}
