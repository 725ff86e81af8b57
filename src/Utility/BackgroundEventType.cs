/*
 * Lists the actions a BackgroundEvent can request from the background canvas.
 */
namespace Utility
{
    /// <summary>
    /// BackgroundEvent 事件類型（CanvasBackground）
    /// </summary>
    public enum BackgroundEventType
    {
        ChangeBackground,
        SetCharacterSkin,
        ResetBackground,
    }
}
