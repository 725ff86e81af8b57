using Utility.ServiceLocator;

namespace Utility
{
    /// <summary>
    /// 對戰模組的服務與畫面。
    /// </summary>
    public class GameNormalServiceLocator : ServiceLocatorBase<GameNormalServiceLocator>
    {
    }
}
