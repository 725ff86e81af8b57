/*
 * Shows the settlement score counting up from its pre-match value to the final value. SetData
 * stores both numbers and displays the starting value. SetCallback must be called afterwards to
 * start the count, and it invokes PointFinishCallback once the tween completes.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace QUAMEDOR
{
    /// <summary>
    /// 結算分數：由結算前分數跳到結算後分數，跳完呼叫 PointFinishCallback
    /// </summary>
    public class ResultFractionModule : MonoBehaviour
    {
        private const float CountDuration = 0.6f;
        [SerializeField] private Text _txtScore;
        [SerializeField] private Text _txtAddScore;
        private int _score;
        private int _addScore;

        public Action PointFinishCallback;

        public void SetData(int score, int addScore)
        {
            _score = score;
            _addScore = addScore;
            // The shown start is the final score minus the gain; for example, score 120 with
            // addScore 20 shows 100.
            _txtScore.text = (score - addScore).ToString();
            // A gain of zero shows +0, and a negative gain keeps its own minus sign.
            _txtAddScore.text = addScore >= 0 ? "+" + addScore : addScore.ToString();
        }

        /// <summary>
        /// 開始跳分，完成時呼叫 PointFinishCallback
        /// </summary>
        public void SetCallback()
        {
            // from is captured once, and the tween runs from that value to _score over 0.6
            // seconds.
            int from = _score - _addScore;
            DOTween.To(() => from, v => _txtScore.text = v.ToString(), _score, CountDuration)
                .SetLink(gameObject)
                .OnComplete(() => PointFinishCallback?.Invoke());
        }
    }
}
