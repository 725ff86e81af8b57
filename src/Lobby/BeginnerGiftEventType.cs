namespace Lobby
{
    /// <summary>
    /// 限時禮包事件種類
    /// </summary>
    public enum BeginnerGiftEventType
    {
        /// <summary>打開禮包畫面</summary>
        Open,
        /// <summary>打開並切到指定角色分頁（CharacterID）</summary>
        OpenCharacter,
        /// <summary>商品清單到達（Products）</summary>
        ProductList,
        /// <summary>購買成功（OrderID, GiftStoreID）</summary>
        PurchaseSucceed,
        /// <summary>購買失敗（OrderID, GiftStoreID）</summary>
        PurchaseFailed,
        /// <summary>顯示物品詳情（ItemName）</summary>
        ShowItemDetail,
    }
}
