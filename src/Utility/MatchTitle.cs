/*
 * Wraps a title text and an optional badge view for one name display. Set writes the text first,
 * then asks the badge to load and hides the text once a badge is shown.
 */
using UnityEngine.UI;

namespace Utility
{
    /// <summary>
    /// 名字旁的賽季稱號：稱號文字與稱號徽章；有徽章時以徽章顯示，否則顯示文字
    /// </summary>
    public class MatchTitle
    {
        private readonly Text _title;
        private readonly TitleBadgeView _badge;

        public MatchTitle(Text title, TitleBadgeView badge)
        {
            _title = title;
            _badge = badge;
        }

        public void Set(int titleID)
        {
            MatchCosmeticView.SetTitle(_title, titleID);
            // Without a badge, the text title stays as set.
            if (_badge == null) return;
            _badge.Set(titleID, result =>
            {
                // 徽章顯示時收起文字稱號
                if (result == TitleBadgeResult.Badge && _title != null)
                {
                    _title.gameObject.SetActive(false);
                }
            });
        }

        public void Clear()
        {
            // Passing 0 resets the text title.
            MatchCosmeticView.SetTitle(_title, 0);
            _badge?.Clear();
        }
    }
}
