using UnityEngine;
using UnityEngine.UI;

namespace ESP.SkillUpgradeV24
{
    /// <summary>升級演出的半透明遮罩：整塊矩形，顏色取 Graphic.color</summary>
    [RequireComponent(typeof(CanvasRenderer))]
    public sealed class UpgradeDimGraphic : MaskableGraphic
    {
    }
}
