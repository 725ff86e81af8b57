/*
 * Shows the support center canvas on ShowCanvas; other SupportCenterEvent types are ignored.
 */
namespace Utility
{
    /// <summary>
    /// 客服中心（LobbyCreate.CloneSupportCenter 登記）
    /// </summary>
    public class CanvasSupportCenter : PlainCanvas<SupportCenterEvent>
    {
        public override void OnEventTrigger(SupportCenterEvent e)
        {
            if (e.Type == SupportCenterEventType.ShowCanvas) Show("客服中心");
        }
    }
}
