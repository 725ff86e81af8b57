/*
 * Holds, in a shared static property, the pass ticket ID to display.
 */
namespace Lobby
{
    /// <summary>通行證資訊列表：要顯示的通行證（0 = 一般通行證）</summary>
    public class PassTicketInfoListComment
    {
        public static int ViewPassTicketID { get; set; }
    }
}
