using UnityEngine;
using UnityEngine.UI;
using Utility.Localization;

namespace Utility
{
    /// <summary>
    /// 「點擊空白處關閉」提示：文字取本地化 825，透明度來回閃爍（不受 timeScale 影響）。
    /// </summary>
    public class CloseHintFlash : MonoBehaviour
    {
        public const string NodeName = "txt_CloseHint";
        private const string HintKey = "825";
        private const float Period = 1.6f;
        private const float MinAlpha = 0.35f;

        private Text _text;

        /// <summary>在 root 底下找 txt_CloseHint 並掛上閃爍；沒有就不做事</summary>
        public static void AttachIn(Transform root)
        {
            if (root == null) return;
            foreach (var text in root.GetComponentsInChildren<Text>(true))
            {
                if (text.name == NodeName)
                {
                    Attach(text);
                    return;
                }
            }
        }

        public static void Attach(Text text)
        {
            if (text == null) return;
            var hint = LocalizationMGR.Inst.GetLocalizedString(HintKey);
            if (!string.IsNullOrEmpty(hint)) text.text = hint;
            var flash = text.GetComponent<CloseHintFlash>();
            if (flash == null) flash = text.gameObject.AddComponent<CloseHintFlash>();
            flash._text = text;
        }

        private void Update()
        {
            if (_text == null) return;
            var t = Mathf.PingPong(Time.unscaledTime * 2f / Period, 1f);
            var c = _text.color;
            c.a = Mathf.Lerp(MinAlpha, 1f, t);
            _text.color = c;
        }
    }
}
