using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

namespace Utility
{
    /// <summary>
    /// 移動模組：移到指定的 localPosition，完成時通知 OnComplete
    /// </summary>
    public class CharacterMovement : CharacterModule
    {
        public UnityEvent<Character> OnComplete = new UnityEvent<Character>();
        private Tween _tween;

        public void MoveTo(Vector3 localPosition, float duration)
        {
            _tween?.Kill();
            _tween = transform.DOLocalMove(localPosition, duration).SetLink(gameObject)
                .OnComplete(() => { _tween = null; OnComplete.Invoke(Character != null ? Character : GetComponent<Character>()); });
        }

        public override void ResetModule()
        {
            _tween?.Kill();
            _tween = null;
        }
    }
}
