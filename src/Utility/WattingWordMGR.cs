/*
 * Plays a looping wave over a row of Text characters. Each character rises by the amplitude and
 * falls back, starting a fixed delay after the previous one, and the whole set restarts once the
 * slowest character finishes. Play rebuilds the sequence from scratch, and Reset or a new Play
 * kills the running one.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Utility
{
    public class WattingWordMGR : MonoBehaviour
    {
        /// <summary>
        /// The array size here only applies to newly added components. The serialized array length
        /// decides how many characters animate.
        /// </summary>
        [SerializeField] private Text[] _texts = new Text[13];
        [SerializeField] private float _amplitude = 20f;       // 波浪振幅
        [SerializeField] private float _upDuration = 0.4f;      // 向上耗時
        [SerializeField] private float _downDuration = 0.4f;    // 向下耗時
        [SerializeField] private float _delayBetweenChars = 0.08f; // 字與字的延遲
        
        private Sequence _waveSequence;

        /// <summary>
        /// 初始化
        /// </summary>
        public void Init()
        {
            Reset();
        }

        public void Play()
        {
            // 先停掉上一輪的無限循環，避免兩個序列搶同一組字
            _waveSequence?.Kill();
            // 创建波浪动画序列
            _waveSequence = DOTween.Sequence();

            // 为每个字母创建动画
            for (int i = 0; i < _texts.Length; i++)
            {
                // Null slots still count toward the delay index, so a gap in the array leaves a
                // gap in the wave's timing.
                if (_texts[i] == null) continue;

                // 重置位置
                var letterRect = _texts[i].rectTransform;
                // Y is reset to 0 before building, so a wave killed mid-flight does not restart
                // from a raised position.
                letterRect.anchoredPosition = new Vector2(letterRect.anchoredPosition.x, 0);

                // 创建单个字母的序列
                var charSequence = DOTween.Sequence();
                charSequence.Append(letterRect.DOAnchorPosY(_amplitude, _upDuration).SetEase(Ease.OutQuad))
                    .Append(letterRect.DOAnchorPosY(0, _downDuration).SetEase(Ease.InQuad))
                    .SetDelay(i * _delayBetweenChars); // 添加延迟实现波浪效果

                // 将字母动画加入主序列
                _waveSequence.Join(charSequence);
            }

            // 设置整个序列循环
            _waveSequence.SetLoops(-1, LoopType.Restart);
            // Registers with the nearest parent UI controller, including an inactive one, if any
            // exists. With none found, the endless sequence runs until Reset or the next Play
            // kills it.
            GetComponentInParent<BaseUIController>(true)?.RegisterManagedTween(_waveSequence);
        }
        
        public void Reset()
        {
            _waveSequence?.Kill();
        }
    }
}
