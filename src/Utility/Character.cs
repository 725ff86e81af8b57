using System.Collections.Generic;
using UnityEngine;

namespace Utility
{
    /// <summary>
    /// 模組化物件：收集自身與子節點的 CharacterModule，依型別取用
    /// </summary>
    public class Character : MonoBehaviour
    {
        private readonly List<CharacterModule> _modules = new List<CharacterModule>();

        /// <summary>
        /// 收集模組並初始化（含未啟用的子節點）
        /// </summary>
        public void Initialization()
        {
            _modules.Clear();
            _modules.AddRange(GetComponentsInChildren<CharacterModule>(true));
            foreach (var module in _modules)
            {
                module.Character = this;
                module.Initialization();
            }
        }

        public T FindModule<T>() where T : CharacterModule
        {
            foreach (var module in _modules)
            {
                if (module is T found) return found;
            }
            return null;
        }

        public List<T> FindModules<T>() where T : CharacterModule
        {
            var result = new List<T>();
            foreach (var module in _modules)
            {
                if (module is T found) result.Add(found);
            }
            return result;
        }
    }
}
