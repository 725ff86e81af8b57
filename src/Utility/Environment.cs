namespace Utility
{
    /// <summary>
    /// 執行環境（environment.json 的 environment）。正式環境為 Prd。
    /// </summary>
    public enum Environment
    {
        Local,
        Dev,
        Prd,
    }
}
