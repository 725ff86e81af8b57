/*
 * Fade module whose reset makes the CanvasGroup on its own object fully transparent. Without a
 * CanvasGroup, the reset does nothing.
 */
using UnityEngine;

namespace Utility
{
    /// <summary>
    /// 淡入淡出模組：ResetModule 回到全透明
    /// </summary>
    public class CharacterFader : CharacterModule
    {
        public override void ResetModule()
        {
            var group = GetComponent<CanvasGroup>();
            if (group != null)
            {
                group.alpha = 0f;
            }
        }
    }
}
