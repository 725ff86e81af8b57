/*
 * A gift event struct that is sent through EventMGR.SendNotify. One static instance is refilled on
 * every send instead of building a new one. Each static sender writes every field, including Type,
 * Products, OrderID, GiftStoreID, CharacterID and ItemName, and sets those its caller does not
 * pass back to empty, null or 0. A handler therefore never sees a value left over from an earlier
 * event. Any new field must be reset in every sender for this to keep holding.
 */
using System;
using System.Collections.Generic;
using Utility.Event;

namespace Lobby
{
    public struct BeginnerGiftEvent
    {
        public BeginnerGiftEventType Type;
        public List<BeginnerGiftProductInfo> Products;
        public string OrderID;       // 購買回呼用（Succeed/Failed）
        public int GiftStoreID;      // 購買回呼用
        public int CharacterID;      // 指定要顯示的角色分頁

        /// <summary>
        /// This is shared by all senders. The unconditional reset of each field in every overload
        /// is what keeps values from leaking between events.
        /// </summary>
        private static BeginnerGiftEvent _event;

        public static void Trigger(BeginnerGiftEventType type)
        {
            _event.Type = type;
            _event.Products = null;
            _event.OrderID = "";
            _event.GiftStoreID = 0;
            _event.CharacterID = 0;
            _event.ItemName = "";
            EventMGR.SendNotify(_event);
        }

        public static void Trigger(BeginnerGiftEventType type, int characterId)
        {
            _event.Type = type;
            _event.Products = null;
            _event.OrderID = "";
            _event.GiftStoreID = 0;
            _event.CharacterID = characterId;
            _event.ItemName = "";
            EventMGR.SendNotify(_event);
        }

        // ItemDetail：以物品名顯示物品詳情。
        public string ItemName;  // ItemDetail 的物品名
        /// <summary>
        /// This sender always uses ShowItemDetail as the type, so callers pass only the item name.
        /// </summary>
        public static void TriggerItemDetail(string itemName)
        {
            _event.Type = BeginnerGiftEventType.ShowItemDetail;
            _event.Products = null;
            _event.OrderID = "";
            _event.GiftStoreID = 0;
            _event.CharacterID = 0;
            _event.ItemName = itemName;
            EventMGR.SendNotify(_event);
        }

        /// <summary>
        /// Only the list reference is stored. A handler sees later changes the caller makes to the
        /// same list.
        /// </summary>
        public static void Trigger(BeginnerGiftEventType type, List<BeginnerGiftProductInfo> products)
        {
            _event.Type = type;
            _event.Products = products;
            _event.OrderID = "";
            _event.GiftStoreID = 0;
            _event.CharacterID = 0;
            _event.ItemName = "";
            EventMGR.SendNotify(_event);
        }

        /// <summary>
        /// The order ID and store ID travel together. CharacterID and ItemName are cleared so a
        /// purchase event carries no page or detail target.
        /// </summary>
        public static void Trigger(BeginnerGiftEventType type, string orderID, int storeID)
        {
            _event.Type = type;
            _event.Products = null;
            _event.OrderID = orderID;
            _event.GiftStoreID = storeID;
            _event.CharacterID = 0;
            _event.ItemName = "";
            EventMGR.SendNotify(_event);
        }
    }
}
