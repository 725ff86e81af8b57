using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Utility
{
    /// <summary>
    /// 「點擊空白處關閉」提示的呼吸閃爍。
    /// </summary>
    public static class CloseHintFlash
    {
        private const float MinAlpha = 0.35f;
        private const float Period = 1.2f;

        /// <summary>root 底下名稱含 CloseHint 的 Text 全部加上閃爍。</summary>
        public static void AttachIn(Transform root)
        {
            if (root == null) return;
            foreach (Text text in root.GetComponentsInChildren<Text>(true))
            {
                if (text.name.Contains("CloseHint")) Attach(text);
            }
        }

        public static void Attach(Text text)
        {
            if (text == null) return;
            text.DOKill();
            text.DOFade(MinAlpha, Period * 0.5f).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo).SetLink(text.gameObject);
        }
    }
}
