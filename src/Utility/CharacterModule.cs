using UnityEngine;

namespace Utility
{
    /// <summary>
    /// Character 的功能模組
    /// </summary>
    public class CharacterModule : MonoBehaviour
    {
        /// <summary>所屬的 Character（Initialization 時設定）</summary>
        public Character Character { get; set; }

        public virtual void Initialization()
        {
        }

        /// <summary>
        /// 回到初始狀態
        /// </summary>
        public virtual void ResetModule()
        {
        }
    }
}
