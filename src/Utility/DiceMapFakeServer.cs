/*
 * Holds a static on/off flag, and every assignment through Enabled is logged, even when the value
 * does not change.
 */
using UnityEngine;

namespace Utility
{
    /// <summary>
    /// 骰子環島假伺服器開關：QA 注入主題季假資料後開啟，骰子環島改由本機回應
    /// </summary>
    public static class DiceMapFakeServer
    {
        private static bool _enabled;

        public static bool Enabled
        {
            get => _enabled;
            set
            {
                _enabled = value;
                Debug.Log($"[DiceMapFakeServer] Enabled={value}");
            }
        }
    }
}
