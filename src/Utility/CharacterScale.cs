/*
 * Scale module that grows its transform from zero to full size with a DOTween tween linked to the
 * GameObject. When the tween finishes, it invokes OnComplete with its Character, or with a
 * Character component on the same object if the field is unset.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

namespace Utility
{
    /// <summary>
    /// 縮放模組：由 0 放大到 1，完成時通知 OnComplete
    /// </summary>
    public class CharacterScale : CharacterModule
    {
        public float Duration = 0.2f;
        public UnityEvent<Character> OnComplete = new UnityEvent<Character>();
        private Tween _tween;

        public void Play()
        {
            // Killing the previous tween lets Play restart cleanly when it is called
            // mid-animation.
            _tween?.Kill();
            transform.localScale = Vector3.zero;
            _tween = transform.DOScale(Vector3.one, Duration).SetEase(Ease.OutQuad).SetLink(gameObject)
                .OnComplete(() => { _tween = null; OnComplete.Invoke(Character != null ? Character : GetComponent<Character>()); });
        }

        public override void ResetModule()
        {
            // Kills the tween without completing it, so OnComplete is not invoked, and leaves the
            // scale at 1.
            _tween?.Kill();
            _tween = null;
            transform.localScale = Vector3.one;
        }
    }
}
