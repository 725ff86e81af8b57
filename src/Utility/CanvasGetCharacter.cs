/*
 * Shows the obtained character ids on one line joined with the ideographic comma, for example
 * 101、102.
 */
using System.Collections.Generic;

namespace Utility
{
    /// <summary>
    /// 獲得角色展示（UICreationService.OpenGetCharacter 登記）
    /// </summary>
    public class CanvasGetCharacter : PlainCanvas
    {
        public void Open(List<int> characterIds) => Show("獲得角色：" + string.Join("、", characterIds));
    }
}
