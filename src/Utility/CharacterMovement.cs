/*
 * Movement module that tweens its RectTransform's anchoredPosition between a start point and an
 * end point with DOTween. Initialization must run first so the RectTransform is cached.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

namespace Utility
{
    /// <summary>
    /// 位移模組：從起點移到終點（anchoredPosition）
    /// </summary>
    public class CharacterMovement : CharacterModule
    {
        [SerializeField] private Vector2 _from;
        [SerializeField] private Vector2 _to;
        [SerializeField] private float _duration = 0.3f;

        public UnityEvent<Character> OnComplete = new UnityEvent<Character>();
        private RectTransform _rect;

        public override void Initialization()
        {
            base.Initialization();
            _rect = GetComponent<RectTransform>();
        }

        /// <summary>
        /// 由起點移到終點，完成時呼叫 onComplete
        /// </summary>
        public void DoMovement(Action onComplete = null)
        {
            // The reset kills any running tween and snaps to _from, so every forward move runs the
            // full path.
            ResetModule();
            _rect.DOAnchorPos(_to, _duration).SetEase(Ease.OutQuad).OnComplete(() => onComplete?.Invoke());
        }

        /// <summary>
        /// 由終點退回起點
        /// </summary>
        public void DoOutMovement()
        {
            if (_rect == null) return;
            // Kills the forward tween so the two tweens do not compete. Unlike DoMovement, it
            // starts from the current position and has no completion callback.
            _rect.DOKill();
            _rect.DOAnchorPos(_from, _duration).SetEase(Ease.InQuad);
        }

        public override void ResetModule()
        {
            base.ResetModule();
            if (_rect == null) return;
            _rect.DOKill();
            _rect.anchoredPosition = _from;
        }
    }
}
