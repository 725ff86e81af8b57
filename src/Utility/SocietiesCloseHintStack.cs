/*
 * Keeps the close hints of stacked club popups in opening order in one static list; Push disables
 * the previous top and enables the new one, while Pop removes a hint and re-enables whatever is
 * then on top.
 */
using System.Collections.Generic;
using UnityEngine.UI;

namespace Utility
{
    /// <summary>
    /// 疊開的社團彈窗只顯示最上層的「點擊空白處關閉」提示：Push 隱藏下層，Pop 還原下層。
    /// </summary>
    public static class SocietiesCloseHintStack
    {
        private static readonly List<Text> Hints = new List<Text>();

        public static void Push(Text hint)
        {
            if (hint == null) return;
            // Destroyed hints (Unity null) and an earlier entry of the same hint are dropped
            // first, so re-pushing a hint moves it to the top instead of hiding itself.
            Hints.RemoveAll(h => h == null || h == hint);
            if (Hints.Count > 0) Hints[Hints.Count - 1].enabled = false;
            Hints.Add(hint);
            hint.enabled = true;
        }

        public static void Pop(Text hint)
        {
            if (hint == null) return;
            Hints.RemoveAll(h => h == null || h == hint);
            if (Hints.Count > 0) Hints[Hints.Count - 1].enabled = true;
        }
    }
}
