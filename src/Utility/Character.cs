using System.Collections.Generic;
using UnityEngine;

namespace Utility
{
    /// <summary>
    /// 角色物件：底下掛的各模組（移動、動畫…）由這裡找出
    /// </summary>
    public class Character : MonoBehaviour
    {
        private readonly List<MonoBehaviour> _modules = new List<MonoBehaviour>();

        public void Initialization()
        {
            _modules.Clear();
            _modules.AddRange(GetComponentsInChildren<MonoBehaviour>(true));
            _modules.Remove(this);
        }

        public List<T> FindModules<T>()
        {
            var list = new List<T>();
            foreach (var module in _modules)
            {
                if (module is T t) list.Add(t);
            }
            return list;
        }
    }
}
