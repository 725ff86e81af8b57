/*
 * Decides whether the battle-scene dev tool is on. Prd always reports off. In other environments a
 * PlayerPrefs flag decides, defaulting to on in Dev and off elsewhere. SetEnabled writes that flag
 * and saves it at once.
 */
using UnityEngine;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 開發選單「戰鬥場景」的環境開關。
    ///
    /// Prod 一律關閉；其餘環境由 PlayerPrefs 覆蓋預設值。
    /// </summary>
    public static class QA_BattleTestTool
    {
        private const string PREFS_ENABLED = "QA_BattleTestToolEnabled";

        /// <summary>
        /// Dev 預設開，其餘保守關閉。
        /// </summary>
        public static bool IsEnabled
        {
            get
            {
                Environment env = Singleton<StaticData>.Inst.Environment;
                if (env == Environment.Prd)
                {
                    return false;
                }

                // Only a stored 1 counts as on. For example, any non-Dev environment with no saved
                // key reads the default 0 and returns false.
                int defaultValue = env == Environment.Dev ? 1 : 0;
                return PlayerPrefs.GetInt(PREFS_ENABLED, defaultValue) == 1;
            }
        }

        public static void SetEnabled(bool enabled)
        {
            PlayerPrefs.SetInt(PREFS_ENABLED, enabled ? 1 : 0);
            PlayerPrefs.Save();
        }
    }
}
