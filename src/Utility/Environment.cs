namespace Utility
{
    /// <summary>
    /// 執行環境（environment.json 的 environment）。正式環境在程式各處拼作 Prd / Prod / prod，三者同值。
    /// </summary>
    public enum Environment
    {
        Local,
        Dev,
        Prd,
        Prod = Prd,
        prod = Prd,
    }
}
