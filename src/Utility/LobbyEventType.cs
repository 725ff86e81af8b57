/*
 * Kinds of LobbyEvent. LobbyMGR reacts to In, and UICreationService sends GoTo with a shop target.
 */
namespace Utility
{
    public enum LobbyEventType
    {
        GoTo,
        DoOpenRegisterCanvas,
        DoLogOut,
        ShowQA,
        KickOut,
        In,
        CloseLobbyEntry,
        TiroFinish,
        SystemCondition,
        MenuChanged,
        HideAllCanvas,
        HideLobbyBottom,
    }
}
