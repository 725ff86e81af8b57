using Utility.ServiceLocator;

namespace Utility
{
    /// <summary>
    /// 全域通用服務（時間、分析）。
    /// </summary>
    public class GeneralServiceLocator : ServiceLocatorBase<GeneralServiceLocator>
    {
    }
}
