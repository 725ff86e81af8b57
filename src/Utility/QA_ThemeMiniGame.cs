using UnityEngine;

namespace Utility
{
    /// <summary>
    /// QA「主題季小遊戲」框；theme 為 null 時用目前的主題。
    /// </summary>
    public class QA_ThemeMiniGame : QA_CodeFrame
    {
        protected override string Title => "主題季小遊戲";

        public void Initialize(GameObject template, GameObject theme) => Build(template, null);
    }
}
