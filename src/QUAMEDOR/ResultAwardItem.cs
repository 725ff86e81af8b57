using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace QUAMEDOR
{
    /// <summary>
    /// 結算獎勵卡：數量文字 txt_Amount；ArmCountUp 讓數量在 startTime 秒後由 0 跳到最終值。
    /// </summary>
    public class ResultAwardItem : MonoBehaviour
    {
        private Tween _countUp;

        public void ArmCountUp(float startTime, float duration)
        {
            Text amount = transform.Find("txt_Amount")?.GetComponent<Text>();
            if (amount == null || !long.TryParse(amount.text.Replace(",", "").TrimStart('×', 'x'), out long target))
                return;
            string prefix = amount.text.StartsWith("×") ? "×" : string.Empty;
            _countUp?.Kill();
            amount.text = prefix + "0";
            _countUp = DOVirtual.Float(0f, 1f, duration, t => amount.text = prefix + Mathf.RoundToInt(target * t))
                .SetDelay(Mathf.Max(0f, startTime)).SetLink(gameObject);
        }
    }
}
