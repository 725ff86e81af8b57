/*
 * Shows the title collection panel. Open checks AcademyTitle.Enabled, loads and initializes the
 * prefab once, stores the equip callback and sends a list query. The panel becomes visible only
 * when a successful reply reaches Show. Show sorts the reply into _entries and fills a reused pool
 * of rows with badge views, where the player can toggle one owned title as _pickedId. Confirm
 * sends Equip only when the pick differs from the equipped ID, reports the new ID through
 * _onEquipped and closes. _queryVersion ties every async reply to the opening that sent it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utility;
using Utility.Event;
using Utility.Localization;
using Utility.Other;
using Utility.Singleton;
using Utility.UI;
using ClickEvent = Utility.UI.ClickEvent;

namespace Lobby
{
    /// <summary>
    /// 教育版 - 稱號庫面板 <br/>
    /// 只有兩顆按鈕（取消 / 確認），點「確認」才送裝備、關面板。
    /// 開啟時先查詢自己名下的稱號，收到回覆才生成清單。
    /// </summary>
    public class CanvasAcademyTitle : BaseUIController, IEventListener<LobbyEvent>
    {
        /// <summary>AA prefab 位址。</summary>
        public const string ADDRESS = "Cav_AcademyTitle.prefab";

        private const string CANCEL_KEY = "14";   // 取消
        private const string CONFIRM_KEY = "71";  // 確認

        /// <summary>提供灰化材質的參考節點名。</summary>
        private const string GRAYSCALE_REF_NODE = "img_GrayscaleRef";

        /// <summary>
        /// The name text uses OwnedColor or NotOwnedColor depending on ownership. The state text
        /// uses EquippedColor on the equipped row and NotOwnedColor otherwise.
        /// </summary>
        private static readonly Color OwnedColor = new Color32(0x35, 0x35, 0x35, 255);
        private static readonly Color NotOwnedColor = new Color32(0x8B, 0x9D, 0xA3, 255);
        private static readonly Color EquippedColor = new Color32(0x9E, 0x6E, 0x0A, 255);

        private const float NAME_GAP = 24f;   // 名稱文字最右點距狀態文字最左點

        private Transform _content;
        private ScrollRect _scroll;
        private GameObject _itemTemplate;
        /// <summary>
        /// _items and _badges are parallel pools indexed like _entries. Rows are cloned on demand
        /// and never destroyed, only deactivated.
        /// </summary>
        private readonly List<GameObject> _items = new List<GameObject>();
        private readonly List<TitleBadgeView> _badges = new List<TitleBadgeView>();
        private readonly List<AcademyTitleEntry> _entries = new List<AcademyTitleEntry>();
        private Material _grayMaterial;
        /// <summary>
        /// _equippedId is 0 when no owned entry matches the reply's equipped ID. _pickedId is 0
        /// when no row is selected.
        /// </summary>
        private int _equippedId;
        private int _pickedId;
        private bool _isInitialized;
        private bool _isSending;
        /// <summary>
        /// Incremented by each Query and by Close. Reply callbacks compare their captured copy
        /// against it.
        /// </summary>
        private int _queryVersion;

        private Action<int> _onEquipped;

        /// <summary>
        /// 開啟稱號庫：載入 prefab，第一次載入時先初始化，再查詢稱號清單。
        /// </summary>
        /// <param name="onEquipped">裝備成功時帶回新的裝備稱號 ID</param>
        public static void Open(Action<int> onEquipped)
        {
            // When the feature is disabled, Open returns without loading the prefab.
            if (!AcademyTitle.Enabled)
            {
                return;
            }

            LobbyCreate.Inst.CloneThemeMiniGame(ADDRESS, instance =>
            {
                var canvas = instance != null ? instance.GetComponent<CanvasAcademyTitle>() : null;
                if (canvas == null)
                {
                    Debug.LogError("[AcademyTitle] Cav_AcademyTitle.prefab 載入失敗或根節點沒有 CanvasAcademyTitle");
                    return;
                }

                if (!canvas._isInitialized)
                {
                    canvas.Initialize();
                }

                // Overwrites the callback from any earlier opening, so only the latest caller is
                // told about an equip.
                canvas._onEquipped = onEquipped;
                canvas.Query();
            });
        }

        /// <summary>
        /// 收到大廳 In 事件時，面板開著就關掉。
        /// </summary>
        public void OnEventTrigger(LobbyEvent events)
        {
            if (events.Type == LobbyEventType.In && IsShow)
            {
                Close();
            }
        }

        protected override void InitializeUI()
        {
            base.InitializeUI();

            _content = Select("Content").transform;
            _scroll = Select("Scroll").GetComponent<ScrollRect>();

            _itemTemplate = Select("item_Title");
            // The template stays inactive and is only cloned. Clones start inactive until Show
            // activates the rows in use.
            _itemTemplate.SetActive(false);

            // 參考節點上若掛了非預設材質，就拿來當未擁有徽章的灰化材質
            GameObject refGo = Select(GRAYSCALE_REF_NODE);
            var refImg = refGo != null ? refGo.GetComponent<Image>() : null;
            // A missing node, a missing Image or a default material all leave _grayMaterial null,
            // and that null is passed as is to SetGray.
            _grayMaterial = refImg != null && refImg.material != refImg.defaultMaterial ? refImg.material : null;
        }

        protected override void InitializeUIClickEvent()
        {  
            base.InitializeUIClickEvent();

            var cancel = Select("btn_Cancel").GetComponent<ClickEvent>();
            if (cancel is ClickEventWithSound soundClick)
            {
                soundClick.SoundType = SoundType.Cancel;
            }
            // Cancel and the background both go through OnCancel, which refuses to close while an
            // equip request is pending.
            cancel.OnClickCall = OnCancel;

            Select("btn_Confirm").GetComponent<ClickEvent>().OnClickCall = OnConfirm;

            // 點背景關閉
            Select("img_Dim").GetComponent<ClickEvent>().OnClickCall = OnCancel;
        }
        
        protected override void RegisterEvent()
        {
            base.RegisterEvent();

            EventMGR.Subscribe(this);
        }
        
        protected override void UnregisterEvent()
        {
            base.UnregisterEvent();

            EventMGR.UnSubscribe(this);
        }

        protected override void InitializeData()
        {
            base.InitializeData();

            _isInitialized = true;

            // Keeps the panel hidden after setup. Only Show makes it visible, once a query
            // succeeds.
            HideCanvas();
        }

        private void Query()
        {
            IAcademyTitleService service = AcademyTitle.Service;
            // Without a service, no query is sent and the panel stays hidden.
            if (service == null)
            {
                return;
            }

            // Tags this request with a version. For example, opening twice gives versions 1 and 2,
            // and the reply tagged 1 is then dropped.
            int version = ++_queryVersion;

            WaitingEvent.Trigger(WaitingEventType.StartWaiting);

            service.QueryList(reply =>
            {
                // EndWaiting fires before the staleness check, so every StartWaiting is paired
                // even when the reply is discarded.
                WaitingEvent.Trigger(WaitingEventType.EndWaiting);

                // 等回覆期間面板被關掉 / 又開第二次 -> 這筆回覆作廢
                if (this == null || version != _queryVersion)
                {
                    return;
                }

                // A null or failed reply is logged and shows the load-failed tip, and the panel
                // stays hidden.
                if (reply == null || !reply.IsSuccess)
                {
                    Debug.LogError($"[AcademyTitle] 稱號清單查詢失敗 e={reply?.e} ErrString={reply?.ErrString}");
                    TipEvent.Trigger(TipEventType.Fade, AcademyText.LoadFailed);
                    return;
                }

                Show(reply);
            });
        }

        private void Show(AcademyTitleListReply reply)
        {
            ShowCanvas();
            Select("txt_Title").GetComponent<Text>().text = AcademyText.CollectionName("Title");
            Select("btn_Cancel").GetComponentInChildren<Text>().text = LocalizationMGR.Inst.GetLocalizedString(CANCEL_KEY);
            Select("btn_Confirm").GetComponentInChildren<Text>().text = LocalizationMGR.Inst.GetLocalizedString(CONFIRM_KEY);

            CloseHintFlash.AttachIn(Select("ScaledContentWrapper").transform);

            // Clears any sending flag left over from an earlier opening.
            _isSending = false;

            CollectEntries(reply);
            // The selection starts on the equipped title, or on nothing when _equippedId is 0.
            _pickedId = _equippedId;

            for (int i = 0; i < _entries.Count; i++)
            {
                // The pool only grows. With 5 entries and 3 pooled rows, rows 3 and 4 are cloned
                // and rows 0 to 2 are reused.
                if (i >= _items.Count)
                {
                    var go = Instantiate(_itemTemplate, _content);
                    _items.Add(go);
                    _badges.Add(TitleBadgeView.Ensure((RectTransform)go.transform, "img_TitleBadge"));
                }

                SetItem(_items[i], _badges[i], _entries[i]);
            }

            // This pass hides surplus rows. With 3 entries and 5 pooled rows, rows 3 and 4 are
            // deactivated and their badges cleared.
            for (int i = 0; i < _items.Count; i++)
            {
                _items[i].SetActive(i < _entries.Count);
                if (i >= _entries.Count)
                {
                    _badges[i]?.Clear();    // 用不到的槽位清掉徽章
                }
            }

            RefreshPick();

            // Scrolls to the top, where the equipped row is placed first.
            _scroll.verticalNormalizedPosition = 1f;

            CacheData.Inst.SetNowPosition(NowPosition.UserProfileIconSet);
        }

        /// <summary>
        /// 排序：裝備中的放最前面，再來是已擁有，最後是未擁有；沒有顯示名稱的項目不放。
        /// 裝備中的稱號不在這次清單內時 _equippedId 為 0。
        /// </summary>
        private void CollectEntries(AcademyTitleListReply reply)
        {
            _entries.Clear();
            // Reset before sorting, so it stays 0 when no owned entry matches EquippedTitleID.
            _equippedId = 0;

            var equipped = new List<AcademyTitleEntry>();
            var owned = new List<AcademyTitleEntry>();
            var notOwned = new List<AcademyTitleEntry>();

            foreach (AcademyTitleEntry entry in reply.Titles ?? new List<AcademyTitleEntry>())
            {
                // Null entries and titles without a display name are skipped and never get a row.
                if (entry == null || string.IsNullOrEmpty(AcademyTitle.DisplayName(entry.TitleID)))
                {
                    continue;
                }

                // A row counts as equipped only if it is owned and its ID matches. An unowned
                // entry carrying the equipped ID goes to the not-owned group.
                if (entry.IsOwned && entry.TitleID == reply.EquippedTitleID)
                {
                    _equippedId = entry.TitleID;
                    equipped.Add(entry);
                }
                else if (entry.IsOwned)
                {
                    owned.Add(entry);
                }
                else
                {
                    notOwned.Add(entry);
                }
            }

            // Appending the three groups keeps the reply's order within each group. For example,
            // owned IDs 7 and 3 stay in that order after the equipped entry.
            _entries.AddRange(equipped);
            _entries.AddRange(owned);
            _entries.AddRange(notOwned);
        }

        private void SetItem(GameObject item, TitleBadgeView badge, AcademyTitleEntry entry)
        {
            int id = entry.TitleID;
            bool isOwned = entry.IsOwned;

            item.name = id.ToString();

            var name = item.transform.Find("txt_Name").GetComponent<Text>();
            name.text = AcademyTitle.DisplayName(id);
            name.color = isOwned ? OwnedColor : NotOwnedColor;

            var state = item.transform.Find("txt_State").GetComponent<Text>();
            // 裝備中 / 未持有 / 空白
            state.text = id == _equippedId ? AcademyText.TitleEquipped : (isOwned ? string.Empty : AcademyText.TitleNotOwned);
            state.color = id == _equippedId ? EquippedColor : NotOwnedColor;

            // When the state text is empty (owned but not equipped), img_Check becomes the
            // right-hand limit for the name width.
            FitName(item.transform, name.rectTransform, string.IsNullOrEmpty(state.text) ? null : state.rectTransform);

            // The name is hidden first. It shows again only when the badge reports Text or there
            // is no badge.
            name.gameObject.SetActive(false);

            if (badge != null)
            {
                // Badge sizing always measures against txt_State, even when its text is empty.
                PlaceBadge(item.transform, badge, name.rectTransform, state.rectTransform);

                badge.SetGray(!isOwned, _grayMaterial);

                // 徽章回報需要文字時才顯示名稱文字
                badge.Set(id, result => { name.gameObject.SetActive(result == TitleBadgeResult.Text); });
            }
            else
            {
                name.gameObject.SetActive(true);
            }

            // The handler is reassigned on every Show, replacing the one left from the row's
            // previous entry. id and isOwned are captured per call.
            item.GetComponent<ClickEvent>().OnClickCall = () =>
            {
                if (!isOwned)
                {
                    TipEvent.Trigger(TipEventType.Fade, AcademyText.TitleNotOwnedTip);
                    return;
                }

                // Clicking the picked row unpicks it (back to 0). Clicking another owned row moves
                // the pick there.
                _pickedId = _pickedId == id ? 0 : id;
                RefreshPick();
            };
        }

        private static void FitName(Transform item, RectTransform name, RectTransform state)
        {
            // 名稱寬度撐到狀態文字（沒有就用勾選圖）左側，再留 NAME_GAP。
            float width = ((RectTransform)item).rect.width;
            RectTransform anchor = state != null ? state : (RectTransform)item.Find("img_Check");
            // Left edge in item space is width times anchorMin.x, plus anchoredPosition.x, minus
            // size times pivot. Example: width 600, anchor 1, x -80, size 40, pivot 0.5 gives 600
            // - 80 - 20 = 500.
            float anchorLeft = width * anchor.anchorMin.x + anchor.anchoredPosition.x - anchor.sizeDelta.x * anchor.pivot.x;
            float nameLeft = width * name.anchorMin.x + name.anchoredPosition.x - name.sizeDelta.x * name.pivot.x;
            // With anchorLeft 500 and nameLeft 100, the name width becomes 500 - 24 - 100 = 376.
            // It is clamped to 0 when the limit sits left of the name.
            name.sizeDelta = new Vector2(Mathf.Max(0f, anchorLeft - NAME_GAP - nameLeft), name.sizeDelta.y);
        }

        /// <summary>
        /// 徽章放在名稱文字左緣，高度依名稱左緣到狀態文字左側（扣掉 NAME_GAP）的可用寬度換算。
        /// </summary>
        private static void PlaceBadge(Transform item, TitleBadgeView badge, RectTransform name, RectTransform state)
        {
            float width = ((RectTransform)item).rect.width;
            float nameLeft = width * name.anchorMin.x + name.anchoredPosition.x - name.sizeDelta.x * name.pivot.x;
            float stateLeft = width * state.anchorMin.x + state.anchoredPosition.x - state.sizeDelta.x * state.pivot.x;
            // Uses the same edge arithmetic as FitName. The free width becomes the badge height
            // through FrameAspect; for example, space 376 with an aspect of 4 gives a height of
            // 94.
            float space = Mathf.Max(0f, stateLeft - NAME_GAP - nameLeft);

            RectTransform t = badge.RectTransform;
            t.anchorMin = new Vector2(0f, name.anchorMin.y);
            t.anchorMax = new Vector2(0f, name.anchorMax.y);
            // With x anchors at 0 and a left-middle pivot, the badge's left edge sits at nameLeft,
            // level with the name.
            t.pivot = new Vector2(0f, 0.5f);
            t.anchoredPosition = new Vector2(nameLeft, name.anchoredPosition.y);
            badge.SetHeight(space / TitleBadgeView.FrameAspect);
        }

        private void RefreshPick()
        {
            for (int i = 0; i < _entries.Count; i++)
            {
                // At most one row matches a nonzero _pickedId. With 0, every row shows the
                // unpicked face unless an entry has ID 0.
                bool isPicked = _entries[i].TitleID == _pickedId;
                Transform item = _items[i].transform;
                item.Find("img_Face").gameObject.SetActive(!isPicked);
                item.Find("img_FaceOn").gameObject.SetActive(isPicked);
                item.Find("img_Check").gameObject.SetActive(isPicked);
            }
        }

        private void OnConfirm()
        {
            // _isSending blocks a second send while an Equip reply is pending.
            if (!IsShow || _isSending)
            {
                return;
            }

            // An unchanged pick, including both being 0, closes without sending a request.
            if (_pickedId == _equippedId)
            {
                Close();
                return;
            }

            IAcademyTitleService service = AcademyTitle.Service;
            if (service == null)
            {
                return;
            }

            _isSending = true;
            // The version and the pick are captured so that a reply arriving after Close or a
            // reopen is ignored, and the log names the ID that was actually sent.
            int version = _queryVersion;
            int picked = _pickedId;

            WaitingEvent.Trigger(WaitingEventType.StartWaiting);

            service.Equip(picked, reply =>
            {
                WaitingEvent.Trigger(WaitingEventType.EndWaiting);

                if (this == null || version != _queryVersion)
                {
                    return;
                }

                // Stale replies have already returned, and Close resets this flag on its own.
                _isSending = false;

                if (reply == null || !reply.IsSuccess)
                {
                    Debug.LogError($"[AcademyTitle] 裝備稱號失敗 TitleID={picked} e={reply?.e} ErrString={reply?.ErrString}");
                    TipEvent.Trigger(TipEventType.Fade, AcademyText.ToggleFailed);
                    return;
                }

                // Reports the ID from the server's reply, not the local pick.
                _onEquipped?.Invoke(reply.EquippedTitleID);
                Close();
            });
        }

        private void OnCancel()
        {
            if (_isSending)
            {
                return;
            }

            Close();
        }

        private void Close()
        {
            if (!IsShow)
            {
                return;
            }

            // Bumping the version invalidates pending Query and Equip replies. Those replies still
            // end their waiting indicator.
            _queryVersion++;
            _isSending = false;

            foreach (TitleBadgeView badge in _badges)
            {
                // Badges on every pooled row are cleared when the panel closes, and Show sets them
                // again.
                badge?.Clear();     // 關閉時清掉徽章
            }

            CacheData.Inst.SetNowPosition(NowPosition.UserProfile);
            HideCanvas();
        }

        private GameObject Select(string name)
        {
            return Utilities.Select(RootTransformCache, transform, name);
        }
    }
}
