namespace Utility
{
    /// <summary>
    /// 社團商店分頁：社團獎章 / 競速獎章
    /// </summary>
    public enum SocietiesShopTab
    {
        Club,
        Race,
    }
}
