/*
 * Builds a single summary line. A positive id names that season pass, and zero or below names the
 * general pass. The open pass ids follow, and a missing PassTickets entry lists nothing.
 */
using Newtonsoft.Json.Linq;

namespace Utility
{
    /// <summary>
    /// 通行證畫面（LobbyCreate.CloneBattlePass 登記）：passticket|info 回包後顯示要看的通行證（0 = 一般通行證）與開放中的通行證
    /// </summary>
    public class CanvasBattlePass : PlainCanvas
    {
        public void Open(int passTicketId, JObject info) =>
            Show($"{(passTicketId > 0 ? $"賽季通行證 {passTicketId}" : "通行證")}：開放中 {string.Join("、", info["PassTickets"] ?? new JArray())}");
    }
}
