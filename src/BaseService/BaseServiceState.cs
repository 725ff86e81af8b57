/*
 * Base has value 0, so it is the default for any unassigned field.
 */
namespace BaseService
{
    /// <summary>
    /// 目前所在的模組（CacheData.NowState）
    /// </summary>
    public enum BaseServiceState
    {
        Base,
        Login,
        Lobby,
        GameNormal,
    }
}
