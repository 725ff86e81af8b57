namespace Utility
{
    public enum LobbyEventType
    {
        GoTo,
    }
}
