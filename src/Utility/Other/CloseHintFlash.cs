/*
 * Pulses a label's alpha on a fixed cycle using unscaled time, so it keeps running while timeScale
 * is zero. Attach adds or reuses the component on the label's object. AttachIn finds the first
 * txt_CloseHint label under a root, inactive ones included, sets its text from localization key
 * 825 when that is non-empty, and attaches.
 */
using UnityEngine;
using UnityEngine.UI;
using Utility.Extensions;

namespace Utility.Other
{
    /// <summary>
    /// 「點擊關閉」提示文字的呼吸閃爍（不受 timeScale 影響）
    /// </summary>
    public class CloseHintFlash : MonoBehaviour
    {
        private const float Period = 1.6f;
        private const float MinAlpha = 0.35f;

        private Text _text;

        public static void Attach(Text text)
        {
            if (text == null)
            {
                return;
            }
            text.gameObject.GetOrAddComponent<CloseHintFlash>()._text = text;
        }

        /// <summary>
        /// 在 root 底下找 txt_CloseHint，填入本地化 825 並掛上閃爍；沒有就不做事
        /// </summary>
        public static void AttachIn(Transform root)
        {
            if (root == null)
            {
                return;
            }
            foreach (var text in root.GetComponentsInChildren<Text>(true))
            {
                if (text.name == "txt_CloseHint")
                {
                    var hint = Localization.LocalizationMGR.Inst.GetLocalizedString("825");
                    if (!string.IsNullOrEmpty(hint)) text.text = hint;
                    Attach(text);
                    return;
                }
            }
        }

        private void Update()
        {
            if (_text == null)
            {
                return;
            }
            // wave runs from 1 down to 0 and back each Period; at time 0 alpha is 1, and 0.8 s
            // later it is MinAlpha 0.35.
            float wave = 0.5f + 0.5f * Mathf.Cos(Time.unscaledTime * Mathf.PI * 2f / Period);
            var color = _text.color;
            color.a = Mathf.Lerp(MinAlpha, 1f, wave);
            _text.color = color;
        }
    }
}
