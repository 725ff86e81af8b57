namespace Utility
{
    /// <summary>
    /// 商城（UICreationService.OpenStore 登記）：GoTo Shop 顯示要開的分頁
    /// </summary>
    public class CanvasStore : LobbyPageCanvas
    {
        protected override LobbyTarget Page => LobbyTarget.Shop;
        protected override string TitleOf(LobbyEvent e) => $"商城：{e.StoreTarget}";
    }
}
