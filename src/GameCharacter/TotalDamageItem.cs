/*
 * Accumulates a combo's damage into one total display. SetData adds a hit and records whether the
 * combo ended, and Refresh shows the total and, at the end, schedules ForceRecycle after a short
 * stay. DoScale gives the total a brief pop.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Utility;
using Utility.Other;

namespace GameCharacter
{
    /// <summary>
    /// 連擊總傷害：累加每段傷害，連擊結束後停留一下再回收（停留中再命中會接著累加）
    /// </summary>
    public class TotalDamageItem : CharacterModule
    {
        private const float StayAfterEnd = 1.5f;
        private GameObject _objTotal;
        private Text _txtTotalDamage;
        private float _total;
        private bool _isEnd;
        private int _hitStatus;
        private Sequence _recycle;

        public float Total => _total;

        public override void Initialization()
        {
            base.Initialization();
            _objTotal = Utilities.Select(RootTransformCache, transform, "TotalDamage");
            _txtTotalDamage = Utilities.Select(RootTransformCache, transform, "txt_TotalDamage")?.GetComponent<Text>();
            // Starts hidden with a zero total.
            ForceRecycle();
        }

        /// <summary>
        /// isEnd：此段結束連擊；damage 累加到總傷害；increase 為本段的回復量（不計入）
        /// </summary>
        public void SetData(bool isEnd, float damage, float increase, int hitStatus)
        {
            // 回收前到的傷害都累加；回收（連擊結束後停留時間到）後從 0 起算
            _total += damage;
            _isEnd = isEnd;
            _hitStatus = hitStatus;
        }

        public void Refresh()
        {
            // Any hit refreshed during the stay cancels the pending recycle, so the total keeps
            // growing: hits of 30 and 50 (end) show 80, and a hit of 20 arriving 1 s later shows
            // 100 with no recycle unless that hit also ends the combo.
            _recycle?.Kill();
            _recycle = null;
            // A total of 0, such as a combo made only of heals, keeps the display hidden.
            if (_objTotal != null) _objTotal.SetActive(_total > 0);
            if (_txtTotalDamage != null) _txtTotalDamage.text = $"{_total}";
            if (_isEnd)
            {
                _recycle = DOTween.Sequence().AppendInterval(StayAfterEnd).AppendCallback(ForceRecycle);
                _recycle.SetLink(gameObject);
            }
        }

        public void DoScale()
        {
            if (_objTotal == null) return;
            _objTotal.transform.DOKill();
            // The total starts at 1.2 times size and shrinks back to 1 over 0.2 s.
            _objTotal.transform.localScale = Vector3.one * 1.2f;
            _objTotal.transform.DOScale(1f, 0.2f);
        }

        public void ForceRecycle()
        {
            _recycle?.Kill();
            _recycle = null;
            _total = 0;
            _isEnd = false;
            if (_objTotal != null) _objTotal.SetActive(false);
        }
    }
}
