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

        public void Initialization()
        {
            _modules.Clear();
            _modules.AddRange(GetComponents<CharacterModule>());
            foreach (var go in AdditionalModuleList)
            {
                if (go != null) _modules.AddRange(go.GetComponents<CharacterModule>());
            }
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
