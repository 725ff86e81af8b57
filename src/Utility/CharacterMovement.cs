using UnityEngine;

namespace Utility
{
    /// <summary>
    /// 角色模組：進場 / 退場位移（進場時由 From 移到原位，退場移回 From）
    /// </summary>
    public class CharacterMovement : MonoBehaviour
    {
        public Vector2 From = new Vector2(0f, -200f);
        public bool IsIn { get; private set; }
        private Vector2 _home;
        private bool _hasHome;

        public void DoMovement(object arg = null)
        {
            var rect = transform as RectTransform;
            if (rect != null)
            {
                if (!_hasHome) { _home = rect.anchoredPosition; _hasHome = true; }
                rect.anchoredPosition = _home;
            }
            IsIn = true;
        }

        public void DoOutMovement()
        {
            var rect = transform as RectTransform;
            if (rect != null && _hasHome)
            {
                rect.anchoredPosition = _home + From;
            }
            IsIn = false;
        }

        public void ResetModule()
        {
            IsIn = false;
        }
    }
}
