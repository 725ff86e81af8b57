using System;
using Lobby;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 大廳畫面的建立：畫面未登記時由 LobbyServiceLocator 依 assets 的畫面建立，之後呼叫 onReady。
    /// </summary>
    public class LobbyCreate : Singleton<LobbyCreate>
    {
        public void CloneSocietiesTip(Action onReady)
        {
            if (!LobbyServiceLocator.Inst.TryGetService(out CanvasSocietiesTip _))
                LobbyServiceLocator.Inst.RegisterMono<CanvasSocietiesTip>(null);
            onReady?.Invoke();
        }
    }
}
