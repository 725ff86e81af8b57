/*
 * Runs the limited-time gift screen. An Open or OpenCharacter event shows it and asks the server
 * for products, and the ProductList reply builds the tabs and fills the chosen tab's items; tab
 * clicks from the left actor come back into SelectTab. Items open a detail panel through an event,
 * and Buy goes through the store facade, whose result returns as a purchase event that re-requests
 * the list on success or shows a tip on failure. The facade detects its provider when events are
 * registered and is disposed when they are removed.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Utility;
using Utility.Event;
using Utility.Extensions;
using Utility.Localization;
using Utility.Singleton;
using Utility.UI;

namespace Lobby
{
    /// <summary>
    /// 限時禮包畫面：BeginnerGiftEvent Open / OpenCharacter 開啟並向伺服器要商品清單，ProductList 到達後建左側分頁
    /// （首充 / 精選 / 每個角色一頁）與該頁商品；點商品看物品詳情，購買走原生商店（結果以 PurchaseSucceed / PurchaseFailed 送出）。
    /// </summary>
    public class CanvasBeginnerGift : BaseUIController, IEventListener<BeginnerGiftEvent>
    {
        private const string LeftActorKey = "BeginnerGiftLeftActor";
        private const string ItemDetailKey = "Lobbyitem_detail";
        private const string ItemTemplateName = "LobbyTopicGiftItem";

        private BeginnerGiftLeftActor _left;
        private BeginnerGiftItemDetail _detail;
        private Text _txtTitle;
        private GameObject _itemTemplate;
        /// <summary>
        /// Pooled copies of the item template; the pool only grows, and unused copies are hidden.
        /// </summary>
        private readonly List<GameObject> _items = new List<GameObject>();
        /// <summary>
        /// Products from the last ProductList reply, sorted by ItemSort; every tab is filtered from
        /// this list.
        /// </summary>
        private List<BeginnerGiftProductInfo> _products = new List<BeginnerGiftProductInfo>();
        /// <summary>
        /// Character tabs in order of first appearance among the sorted products.
        /// </summary>
        private readonly List<BeginnerGiftCharacterSection> _characters = new List<BeginnerGiftCharacterSection>();
        private readonly CharacterInfoStoreFacade _store = new CharacterInfoStoreFacade();
        /// <summary>
        /// Character whose tab should open first when the next list arrives.
        /// </summary>
        private int _openCharacterId;

        public void OnEventTrigger(BeginnerGiftEvent e)
        {
            switch (e.Type)
            {
                case BeginnerGiftEventType.Open:
                case BeginnerGiftEventType.OpenCharacter:
                    // Both open types store the event's character ID; SetProducts matches it
                    // against the character tabs and falls back to the first product's tab.
                    _openCharacterId = e.CharacterID;
                    ShowCanvas();
                    Singleton<ClientSend>.Inst.Send(LobbyS2CEvent.BeginnerGiftList);
                    break;
                case BeginnerGiftEventType.ProductList:
                    // A list that arrives while the screen is hidden is dropped; reopening
                    // requests a fresh one.
                    if (IsShow)
                    {
                        SetProducts(e.Products);
                    }
                    break;
                case BeginnerGiftEventType.ShowItemDetail:
                    _detail.Show(e.ItemName);
                    break;
                case BeginnerGiftEventType.PurchaseSucceed:
                    // Requesting the list again lets a new ProductList reply redraw the tabs after
                    // a purchase.
                    Singleton<ClientSend>.Inst.Send(LobbyS2CEvent.BeginnerGiftList);
                    break;
                case BeginnerGiftEventType.PurchaseFailed:
                    TipEvent.Trigger(TipEventType.Fade, BeginnerGiftConst.TipPurchaseFail);
                    break;
            }
        }

        protected override void InitializeUI()
        {
            base.InitializeUI();
            _txtTitle = GetCachedGameObject(BeginnerGiftConst.UiNameTxtTopicTitle).GetComponent<Text>();
            _itemTemplate = GetCachedGameObject(ItemTemplateName);
            // The template stays hidden and serves as both source and parent for the pooled item
            // copies.
            _itemTemplate.SetActive(false);
            // 左側分頁與物品詳情由各自的 prefab 建在畫面下，詳情在最上層
            _left = AddressablesManager.InstantiateCachedSync(LeftActorKey, transform).GetComponent<BeginnerGiftLeftActor>();
            _left.name = BeginnerGiftConst.UiNameLeftActor;
            _left.Initialize();
            // Tab clicks on the left actor call SelectTab with the section index.
            _left.OnTabSelected = SelectTab;
            _detail = AddressablesManager.InstantiateCachedSync(ItemDetailKey, transform).GetComponent<BeginnerGiftItemDetail>();
            _detail.name = BeginnerGiftConst.UiNameItemDetail;
            _detail.Initialize();
        }

        protected override void InitializeUIClickEvent()
        {
            base.InitializeUIClickEvent();
            var back = GetCachedGameObject(BeginnerGiftConst.UiNameBtnBack).GetOrAddComponent<ClickEventWithSound>();
            back.SoundType = SoundType.Cancel;
            back.OnClickCall = HideCanvas;
        }

        protected override void RegisterEvent()
        {
            base.RegisterEvent();
            EventMGR.Subscribe<BeginnerGiftEvent>(this);
            // ProviderType must be known before Buy picks a product code, so detection runs when
            // events are registered.
            _store.DetectProviderType();
        }

        protected override void UnregisterEvent()
        {
            base.UnregisterEvent();
            EventMGR.UnSubscribe<BeginnerGiftEvent>(this);
            _store.Dispose();
        }

        protected override void InitializeData()
        {
            base.InitializeData();
            HideCanvas();
        }

        public override void HideCanvas()
        {
            // Hiding the screen also closes any open item detail.
            _detail.Hide();
            base.HideCanvas();
        }

        /// <summary>
        /// 依 ItemSort 排序；有條件角色的商品各成一個角色分頁（依出現順序），首充進首充頁，其餘進精選頁。
        /// 開啟時指定的角色有分頁就先顯示它，否則顯示第一個商品的分頁。
        /// </summary>
        private void SetProducts(List<BeginnerGiftProductInfo> products)
        {
            _products = (products ?? new List<BeginnerGiftProductInfo>()).OrderBy(p => p.ItemSort).ToList();
            _characters.Clear();
            // With sorted products targeting characters 7, 3, 7, character 7 gets section
            // Character + 0 and character 3 gets Character + 1.
            foreach (var id in _products.Where(p => p.ConditionTargetID > 0).Select(p => p.ConditionTargetID).Distinct())
            {
                _characters.Add(new BeginnerGiftCharacterSection { SectionIndex = BeginnerGiftSectionIndex.Character + _characters.Count, CharacterId = id });
            }
            // SectionOf looks characters up in _characters, which is why that list is rebuilt
            // before any SectionOf call here; the two flags tell the left actor whether any
            // product falls in the first-recharge and featured sections.
            _left.UpdateTabVisibility(_products.Exists(p => SectionOf(p) == BeginnerGiftSectionIndex.FirstRecharge),
                _products.Exists(p => SectionOf(p) == BeginnerGiftSectionIndex.Featured));
            _left.SetCharacterTabs(_characters, CharacterName);
            var open = _characters.Find(c => c.CharacterId == _openCharacterId);
            // With no products at all, the first-recharge tab is selected.
            SelectTab(open != null ? open.SectionIndex : _products.Count > 0 ? SectionOf(_products[0]) : BeginnerGiftSectionIndex.FirstRecharge);
        }

        private int SectionOf(BeginnerGiftProductInfo product)
        {
            if (product.ConditionTargetID > 0)
            {
                return _characters.Find(c => c.CharacterId == product.ConditionTargetID).SectionIndex;
            }
            // Products without a target character go to first recharge when their item type
            // matches, and to featured otherwise.
            return product.ItemType == BeginnerGiftConst.ItemTypeFirstRecharge ? BeginnerGiftSectionIndex.FirstRecharge : BeginnerGiftSectionIndex.Featured;
        }

        private static string CharacterName(int characterId)
        {
            return LocalizationMGR.Inst.GetLocalizedString(Singleton<CharacterTable>.Inst.FindDataByID(characterId)?.CHARACTERS_NAME_ID);
        }

        private void SelectTab(int index)
        {
            _left.SwitchTab(index);
            // The title is the first-recharge or topic text for those sections, and the
            // character's localized name otherwise.
            _txtTitle.text = index == BeginnerGiftSectionIndex.FirstRecharge ? BeginnerGiftConst.TitleTextFirstRecharge
                : index == BeginnerGiftSectionIndex.Featured ? BeginnerGiftConst.TitleTextTopic
                : CharacterName(_characters.Find(c => c.SectionIndex == index)?.CharacterId ?? 0);
            var shown = _products.FindAll(p => SectionOf(p) == index);
            // With 5 pooled copies and 2 products in the tab, no copy is added and 3 are hidden.
            while (_items.Count < shown.Count)
            {
                _items.Add(Instantiate(_itemTemplate, _itemTemplate.transform.parent));
            }
            for (int i = 0; i < _items.Count; i++)
            {
                _items[i].SetActive(i < shown.Count);
                if (i < shown.Count)
                {
                    SetItem(_items[i].transform, shown[i]);
                }
            }
        }

        private void SetItem(Transform item, BeginnerGiftProductInfo product)
        {
            var name = LocalizationMGR.Inst.GetLocalizedString(ItemTable.Inst.FindDataByName(product.ItemName)?.MESSAGE_ID);
            // The name line is the localized item name followed by x and the amount, so an amount
            // of 10 ends in x10.
            BeginnerGiftConst.ApplyText(item.Find(BeginnerGiftConst.UiNameTxtNameCurrent).GetComponent<Text>(), $"{name} x{product.ItemAmount}");
            BeginnerGiftConst.ApplyText(item.Find(BeginnerGiftConst.UiNameTxtOriginalPrice).GetComponent<Text>(),
                string.Format(BeginnerGiftConst.RealMoneyPriceFormat, product.ItemPriceShow));
            var price = string.Format(BeginnerGiftConst.RealMoneyPriceFormat, product.ItemPrice);
            BeginnerGiftConst.ApplyText(item.Find(BeginnerGiftConst.UiNameBtnBuy + "/" + BeginnerGiftConst.UiNameTxtBuy).GetComponent<Text>(),
                product.ItemType == BeginnerGiftConst.ItemTypeFirstRecharge ? string.Format(BeginnerGiftConst.FirstRechargeBuyLocalizedTextFormat, price) : price);
            // Assigning OnClickCall replaces any earlier handler, so a reused copy acts only on
            // its current product.
            item.Find(BeginnerGiftConst.UiNameImgBg).gameObject.GetOrAddComponent<ClickEventWithSound>().OnClickCall =
                () => BeginnerGiftEvent.TriggerItemDetail(product.ItemName);
            var buy = item.Find(BeginnerGiftConst.UiNameBtnBuy).gameObject.GetOrAddComponent<ClickEventWithSound>();
            buy.ClickCooldown = BeginnerGiftConst.BuyClickCooldown;
            buy.OnClickCall = () => Buy(product);
        }

        /// <summary>
        /// 依平台取商品代碼；沒有代碼時提示。訂單號在這裡產生，購買結果帶同一訂單號與 StoreID 送出。
        /// </summary>
        private void Buy(BeginnerGiftProductInfo product)
        {
            // The product is converted through JSON into a ProductsInfo so
            // CharacterInfoStoreFacade.SortProductCodes can pick the code for the detected
            // ProviderType; the first result is used.
            var code = CharacterInfoStoreFacade.SortProductCodes(new List<ProductsInfo> { JObject.FromObject(product).ToObject<ProductsInfo>() }, _store.ProviderType)[0];
            if (string.IsNullOrEmpty(code))
            {
                TipEvent.Trigger(TipEventType.Fade, BeginnerGiftConst.TipPurchaseFailNoProductCode);
                return;
            }
            // The order ID is a new GUID written as 32 hex digits without hyphens, and it is sent
            // with the store ID in the result event.
            var orderId = System.Guid.NewGuid().ToString("N");
            _store.BuyProduct(code, product.StoreID, orderId, ok => BeginnerGiftEvent.Trigger(
                ok ? BeginnerGiftEventType.PurchaseSucceed : BeginnerGiftEventType.PurchaseFailed, orderId, product.StoreID));
        }
    }
}
