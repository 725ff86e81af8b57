/*
 * Shows the club info canvas on OpenInfo and hides it on CloseInfo. Any other SocietiesEvent type
 * leaves the canvas as it is.
 */
namespace Utility
{
    /// <summary>
    /// 社團資訊（LobbyCreate.CloneSocietiesInfo 登記）：OpenInfo 開、CloseInfo 關
    /// </summary>
    public class CanvasSocietiesInfo : PlainCanvas<SocietiesEvent>
    {
        public override void OnEventTrigger(SocietiesEvent e)
        {
            if (e.Type == SocietiesEventType.OpenInfo) Show("社團資訊");
            else if (e.Type == SocietiesEventType.CloseInfo) HideCanvas();
        }
    }
}
