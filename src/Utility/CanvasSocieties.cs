/*
 * Lobby page canvas bound to the Societies target. Its title shows the club ID when MyClubID is
 * positive, and the join text when it is zero or negative.
 */
namespace Utility
{
    /// <summary>
    /// 社團分頁（SocietiesEntry.Open 登記）：GoTo Societies 顯示；沒有社團時是加入頁
    /// </summary>
    public class CanvasSocieties : LobbyPageCanvas
    {
        protected override LobbyTarget Page => LobbyTarget.Societies;
        protected override string TitleOf(LobbyEvent e) => SocietiesDefine.MyClubID > 0 ? $"社團：{SocietiesDefine.MyClubID}" : "社團：加入社團";
    }
}
