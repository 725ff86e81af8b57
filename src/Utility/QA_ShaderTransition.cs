/*
 * Code-built QA frame with a title, and a close control cloned from the given back template.
 */
using UnityEngine;

namespace Utility
{
    /// <summary>
    /// QA「轉場Shader」框。
    /// </summary>
    public class QA_ShaderTransition : QA_CodeFrame
    {
        protected override string Title => "轉場Shader";

        public void Initialize(GameObject template, GameObject back) => Build(template, back);
    }
}
