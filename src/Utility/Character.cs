using UnityEngine;

namespace Utility
{
    /// <summary>
    /// 角色：建立時初始化底下所有模組，FindModule 取得模組
    /// </summary>
    public class Character : MonoBehaviour
    {
        private void Awake()
        {
            foreach (var module in GetComponentsInChildren<CharacterModule>(true))
            {
                module.Initialization();
            }
        }

        public T FindModule<T>() where T : CharacterModule
        {
            return GetComponentInChildren<T>(true);
        }
    }
}
