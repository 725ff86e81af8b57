using UnityEngine.UI;

/// <summary>
/// 文字四周描邊（以 Shadow 的 effectColor 為描邊色）
/// </summary>
public class BoxOutline : Shadow
{
}
