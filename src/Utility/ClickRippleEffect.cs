/*
 * Global click feedback object. Spawn creates one GameObject holding this component and marks it
 * to survive scene loads. Further calls do nothing while that instance exists.
 */
using UnityEngine;

namespace Utility
{
    /// <summary>
    /// 點擊回饋特效：全域常駐一個（view-only，不影響遊戲狀態）。
    /// </summary>
    public class ClickRippleEffect : MonoBehaviour
    {
        private static ClickRippleEffect _instance;

        /// <summary>
        /// 建立常駐物件；已存在則略過
        /// </summary>
        public static void Spawn()
        {
            // Unity's null check becomes true once the object is destroyed, so Spawn can then
            // create a new one.
            if (_instance != null) return;
            var go = new GameObject("[ClickRippleEffect]");
            _instance = go.AddComponent<ClickRippleEffect>();
            DontDestroyOnLoad(go);
        }
    }
}
