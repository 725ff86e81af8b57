using System.Collections.Generic;
using UnityEngine;

namespace Utility
{
    /// <summary>
    /// 角色模組：掛在 Character 底下，由 Character 建立時 Initialization
    /// </summary>
    public class CharacterModule : MonoBehaviour
    {
        /// <summary>
        /// 節點快取（Utilities.Select）
        /// </summary>
        protected Dictionary<string, GameObject> ecr = new Dictionary<string, GameObject>();

        private Character _character;

        public Character Character => _character != null ? _character : _character = GetComponentInParent<Character>(true);

        protected virtual void Start()
        {
        }

        public virtual void Initialization()
        {
        }

        public virtual void ResetModule()
        {
        }
    }
}
