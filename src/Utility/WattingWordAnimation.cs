/*
 * Bounces one UI element. Init caches its RectTransform, then PlayAnimation moves the element up
 * 20 units and back to 0, taking 0.1 s each way, and invokes Callback when it lands. Init must run
 * before Reset or PlayAnimation.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace Utility
{
    public class WattingWordAnimation : MonoBehaviour
    {
        public Action Callback;
        
        /// <summary>
        /// 動畫時間
        /// </summary>
        private const float AnimationDuration = 0.1f;
        /// <summary>
        /// 動畫高度
        /// </summary>
        private const float WaveHeight = 20;
        
        private RectTransform _rect;

        /// <summary>
        /// 初始化
        /// </summary>
        public void Init()
        {
            _rect = GetComponent<RectTransform>();
        }

        public void Reset()
        {
            // Killing the running tweens first stops an earlier bounce from completing and
            // invoking Callback after this reset.
            _rect.DOKill();
            // This also zeroes the local Z while keeping the current X.
            _rect.localPosition = new Vector3(_rect.localPosition.x, 0, 0);
        }

        /// <summary>
        /// 播放動畫
        /// </summary>
        public void PlayAnimation()
        {
            Reset();
            // 向上移動後向下移動
            _rect.DOLocalMoveY(WaveHeight, AnimationDuration).onComplete +=
                delegate { _rect.DOLocalMoveY(0, AnimationDuration).onComplete += OnComplete; };

            return;

            void OnComplete()
            {
                // Callback must be assigned before the bounce finishes, because it is invoked with
                // no null check.
                Callback.Invoke();
            }
        }
    }
}
