/*
 * Module container. Collect gathers the CharacterModule components on this object and on each
 * non-null object in AdditionalModuleList, then sets every module's Character to this container.
 * Initialization collects afresh and calls each module's Initialization in collection order.
 * FindModule and FindModules collect on first use, so lookups work before Initialization. After
 * that, the list is rebuilt only when Initialization runs again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Utility
{
    /// <summary>
    /// 模組容器：Initialization 收集自身與 AdditionalModuleList 物件上的 CharacterModule，
    /// 逐一綁定並初始化；FindModule 依型別取模組。
    /// </summary>
    public class Character : MonoBehaviour
    {
        public List<GameObject> AdditionalModuleList = new List<GameObject>();

        private readonly List<CharacterModule> _modules = new List<CharacterModule>();

        private bool _isCollected;

        public void Initialization()
        {
            Collect();
            foreach (var module in _modules)
            {
                module.Initialization();
            }
        }

        private void Collect()
        {
            // The list is cleared first, so collecting again does not duplicate modules.
            _isCollected = true;
            _modules.Clear();
            // Own components come first, then the extra objects in list order. This order decides
            // which module FindModule returns.
            _modules.AddRange(GetComponents<CharacterModule>());
            foreach (var go in AdditionalModuleList)
            {
                if (go != null) _modules.AddRange(go.GetComponents<CharacterModule>());
            }
            foreach (var module in _modules)
            {
                module.Character = this;
            }
        }

        /// <summary>
        /// 第一個 T 模組；沒有時為 null（未 Initialization 的角色也找得到）
        /// </summary>
        public T FindModule<T>() where T : CharacterModule
        {
            if (!_isCollected) Collect();
            foreach (var module in _modules)
            {
                // The type test also matches subclasses, e.g. FindModule<CharacterModule>()
                // returns the first module of any kind.
                if (module is T found) return found;
            }
            return null;
        }

        public List<T> FindModules<T>() where T : CharacterModule
        {
            if (!_isCollected) Collect();
            // Returns a new list on each call; the list is empty when no module matches.
            var result = new List<T>();
            foreach (var module in _modules)
            {
                if (module is T found) result.Add(found);
            }
            return result;
        }
    }
}
