namespace Utility
{
    /// <summary>
    /// 原生內購的商店
    /// </summary>
    public enum IapStore
    {
        Google,
        Apple,
    }
}
