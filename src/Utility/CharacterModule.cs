using System.Collections.Generic;
using UnityEngine;

namespace Utility
{
    /// <summary>
    /// 角色模組：由 Character.Initialization 初始化；ecr 為子節點查找快取（Utilities.Select）。
    /// </summary>
    public class CharacterModule : MonoBehaviour
    {
        [HideInInspector]
        public Character Character;

        protected Dictionary<string, GameObject> ecr = new Dictionary<string, GameObject>();

        public virtual void Initialization()
        {
        }
    }
}
