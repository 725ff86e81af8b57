using UnityEngine;

namespace Utility
{
    /// <summary>
    /// 登入模組管理器：啟動完成，收起啟動載入與轉圈畫面，交給登入流程。
    /// </summary>
    public class LoginMGR : MonoBehaviour, IGameService
    {
        private void Start()
        {
            LaunchLoadingEvent.Trigger(LaunchLoadingEventType.HideCanvas);
            CavLoadingEvent.Trigger(CavLoadingEventType.HideLoop);
        }
    }
}
