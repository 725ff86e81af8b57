namespace Utility
{
    public enum LobbyEventType
    {
        GoTo,
        DoOpenRegisterCanvas,
        DoLogOut,
        ShowQA,
        KickOut,
    }
}
