namespace Utility
{
    /// <summary>
    /// NormalMatchEvent 事件類型（ErorrReady 拼寫照舊）
    /// </summary>
    public enum NormalMatchEventType
    {
        RoomNormalMatch,
        ErorrReady,
    }
}
