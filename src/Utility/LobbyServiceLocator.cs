using Utility.ServiceLocator;

namespace Utility
{
    /// <summary>
    /// 大廳模組的服務與畫面。
    /// </summary>
    public class LobbyServiceLocator : ServiceLocatorBase<LobbyServiceLocator>
    {
    }
}
