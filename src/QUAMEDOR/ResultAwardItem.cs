/*
 * Drives one cell of the settlement reward list. InitializeUI must run first because it looks up
 * the name and count texts. SetData then writes those texts, and ArmCountUp reads the count text
 * back so it can animate it from zero. PopIn staggers the cells by their order so the list appears
 * one cell after another. Each tween is linked to the cell's GameObject.
 */
using System;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace QUAMEDOR
{
    /// <summary>
    /// 結算獎勵一項：道具名稱與數量
    /// </summary>
    [Serializable]
    public class ResultAwardItemData
    {
        public string ItemName = "";
        public int Count;
    }

    /// <summary>
    /// 結算獎勵列表的一格；PopIn 依序彈出
    /// </summary>
    public class ResultAwardItem : MonoBehaviour
    {
        private const float PopInDuration = 0.2f;
        private const int PopInIntervalMs = 80;
        private Text _txtName;
        private Text _txtCount;

        public void InitializeUI()
        {
            _txtName = transform.Find("txt_Name").GetComponent<Text>();
            _txtCount = transform.Find("txt_Count").GetComponent<Text>();
        }

        public void SetData(ResultAwardItemData data)
        {
            // A null data blanks both texts instead of throwing.
            _txtName.text = data?.ItemName ?? "";
            _txtCount.text = data != null ? "x" + data.Count : "";
        }

        /// <summary>
        /// 數量在 startTime 秒後（可為負：已過）於 duration 內由 0 跳到最終值
        /// </summary>
        public void ArmCountUp(float startTime, float duration)
        {
            Text count = _txtCount != null ? _txtCount : transform.Find("txt_Count")?.GetComponent<Text>();
            // The target is parsed back from the displayed text, so SetData must already have
            // written x plus a number; for example, "x12" gives 12. If the text cannot be parsed,
            // the method returns without animating anything.
            if (count == null || !int.TryParse(count.text.TrimStart('x'), out int target)) return;
            count.text = "x0";
            // t runs from 0 to 1. With a target of 12 at t = 0.5 the text shows x6. A negative
            // startTime is clamped to zero, so the count starts at once.
            DOVirtual.Float(0f, 1f, duration, t => count.text = "x" + Mathf.RoundToInt(target * t))
                .SetDelay(Mathf.Max(0f, startTime)).SetLink(gameObject);
        }

        /// <summary>
        /// 第 order 個在 order × 80ms 後由 0 放大彈出
        /// </summary>
        public async UniTaskVoid PopIn(int order)
        {
            transform.localScale = Vector3.zero;
            // With order 3 the cell waits 240 ms, staying at scale zero meanwhile. The wait is
            // cancelled if the object is destroyed.
            await UniTask.Delay(order * PopInIntervalMs, cancellationToken: this.GetCancellationTokenOnDestroy());
            transform.DOScale(Vector3.one, PopInDuration).SetEase(Ease.OutQuad).SetLink(gameObject);
        }
    }
}
