namespace Utility
{
    /// <summary>
    /// 商城開啟時的分頁
    /// </summary>
    public enum StoreTarget
    {
        None,
        BuyDiamondSkin,
    }
}
