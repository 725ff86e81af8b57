/*
 * Opens the society shop on its race tab: the shop is cloned first, and the OpenShop event is sent
 * from the clone callback.
 */
using Utility;

namespace Lobby
{
    /// <summary>
    /// 社團競速分組畫面：競速商店入口
    /// </summary>
    public static class CanvasSocietiesRaceGroup
    {
        public static void OpenRaceShop()
        {
            LobbyCreate.Inst.CloneSocietiesShop(() =>
                SocietiesShopEvent.Trigger(SocietiesShopEventType.OpenShop, SocietiesCache.MyInfo, null, null, SocietiesShopTab.Race));
        }
    }
}
