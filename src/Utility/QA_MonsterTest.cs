/*
 * QA frame whose only row hides it and then runs actionCloseAll. IsAllowedEnvironment is true for
 * any environment other than Prd.
 */
using UnityEngine;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// QA「怪物測試」：只在非正式環境出現（骰子環島、大廳 BGM 假資料也共用此開關）。
    /// </summary>
    public class QA_MonsterTest : QA_CodeFrame
    {
        protected override string Title => "怪物測試";

        public static bool IsAllowedEnvironment() => Singleton<StaticData>.Inst.Environment != Environment.Prd;

        public void Initialize(GameObject template, GameObject back)
        {
            // Call Initialize once: Build ignores repeat calls, but AddRow adds another row each
            // time.
            Build(template, back);
            AddRow("Button_CloseAll", "關閉 QA", () =>
            {
                HideCanvas();
                actionCloseAll?.Invoke();
            });
        }
    }
}
