namespace Utility
{
    /// <summary>
    /// 稱號徽章的結果：Hidden 無稱號、Text 只能顯示文字、Badge 徽章已顯示
    /// </summary>
    public enum TitleBadgeResult
    {
        Hidden,
        Text,
        Badge,
    }
}
