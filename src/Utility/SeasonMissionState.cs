/*
 * Display states for a season mission; NotYet is the zero value, so an unset state reads as
 * NotYet.
 */
namespace Utility
{
    /// <summary>賽季任務顯示狀態（ThemeSeasonEvents.Evaluate）</summary>
    public enum SeasonMissionState
    {
        NotYet,
        Missed,
        ClubLocked,
        Claimed,
        Done,
        Claimable,
        Ended,
        DailyFull,
        InProgress,
    }
}
