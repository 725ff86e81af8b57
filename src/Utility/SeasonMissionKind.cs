/*
 * Three mission kinds; Normal is the zero value, so a default value reads as Normal.
 */
namespace Utility
{
    /// <summary>賽季任務種類：一般、路線（有父任務）、卡片（有路線子任務）</summary>
    public enum SeasonMissionKind
    {
        Normal,
        Route,
        Card,
    }
}
