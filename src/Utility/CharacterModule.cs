/*
 * Base class for Character modules with empty virtual hooks. Character sets the Character field
 * before it calls Initialization. Subclasses override ResetModule to restore their starting state.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Utility
{
    /// <summary>
    /// Character 的模組；由 Character.Initialization 綁定後呼叫 Initialization。
    /// </summary>
    public class CharacterModule : MonoBehaviour
    {
        public Character Character;

        /// <summary>
        /// Utilities.Select 的節點快取
        /// </summary>
        protected Dictionary<string, GameObject> RootTransformCache = new Dictionary<string, GameObject>();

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
