/*
 * Shows the club news canvas on OpenNews, with the event's Tab in the title; other event types are
 * ignored.
 */
namespace Utility
{
    /// <summary>
    /// 社團消息（LobbyCreate.CloneSocietiesNews 登記）
    /// </summary>
    public class CanvasSocietiesNews : PlainCanvas<SocietiesNewsEvent>
    {
        public override void OnEventTrigger(SocietiesNewsEvent e)
        {
            if (e.Type == SocietiesNewsEventType.OpenNews) Show($"社團消息：{e.Tab}");
        }
    }
}
