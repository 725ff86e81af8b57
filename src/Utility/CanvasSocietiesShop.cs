/*
 * Shows the club shop canvas on OpenShop, with the event's Tab in the title; other event types are
 * ignored.
 */
namespace Utility
{
    /// <summary>
    /// 社團商店（社團 / 競速分頁）：SocietiesShopEvent OpenShop 開啟
    /// </summary>
    public class CanvasSocietiesShop : PlainCanvas<SocietiesShopEvent>
    {
        public override void OnEventTrigger(SocietiesShopEvent e)
        {
            if (e.Type == SocietiesShopEventType.OpenShop) Show($"社團商店：{e.Tab}");
        }
    }
}
