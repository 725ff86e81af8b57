using Utility.ServiceLocator;

namespace Utility
{
    /// <summary>
    /// BaseService 模組的服務（管理器、共用畫面、封包處理器）。
    /// </summary>
    public class BaseServiceLocator : ServiceLocatorBase<BaseServiceLocator>
    {
    }
}
