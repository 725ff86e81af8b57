/*
 * Code-built QA frame with a title only; passing no close template gives a text close glyph.
 */
using UnityEngine;

namespace Utility
{
    /// <summary>
    /// QA「主題季-骰子環島」框。
    /// </summary>
    public class QA_SeasonDiceMap : QA_CodeFrame
    {
        protected override string Title => "主題季-骰子環島";

        public void Initialize(GameObject template) => Build(template, null);
    }
}
