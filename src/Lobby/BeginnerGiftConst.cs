/*
 * Constants shared by the gift views: child object names and paths, sprite key fragments, tab
 * layer positions and bounce timing, colours, pool and scroll sizes, countdown formats, and
 * localized text lookups. The class keeps no state of its own. The only members with logic are the
 * TabLayerLayout constructor, the two price format getters, which check the localized string
 * before using it, and ApplyText. Every localized property calls LocalizationMGR on each read, so
 * its value follows the active language instead of being fixed at class load.
 */
using System.Collections.Generic;
using UnityEngine;
using Utility.Localization;
using Utility.Singleton;

namespace Lobby
{
    /// <summary>
    /// 限時禮包 view 共用常數（無狀態；提供物件名稱、資源 key、顏色、格式字串）。
    /// 責任：view 端單一來源，避免 palette hex / 字串 literal 散落各檔。
    /// </summary>
    public static class BeginnerGiftConst
    {
        // ---- 購買狀態 ----
        public const int BuyStatusPurchased = 1;
        /// <summary>
        /// The two buy status values are plain ints, so any value other than 1 or 2 matches neither
        /// constant.
        /// </summary>
        public const int BuyStatusCanBuy = 2;

        // ---- ITEM_TYPE 字串（與 ExpandConfig 互動時用）----
        public const string ItemTypeFirstRecharge = "首充";
        public const string ItemTargetTopic = "主題禮包";

        // ---- UI 物件路徑（lp_BeginnerGift.prefab 子物件名稱）----
        public const string UiNameLeftActor = "LeftActor";
        public const string UiNameFirstRechargeController = "FirstRechargeController";
        public const string UiNameTopicController = "TopicController";
        public const string UiNameCharacterController = "CharacterController";
        public const string UiNameBtnBack = "btn_CloseView";
        public const string UiNameSwitchLayoutTop = "SwitchLayoutTop";
        /// <summary>
        /// Names that contain '/' are paths through nested children below the node they are
        /// searched from. The rest are single child names.
        /// </summary>
        public const string UiNameBtnFirstRecharge = "SwitchLayout/Layout/btn_FirstRecharge";
        public const string UiNameBtnFeatured = "TabContent/btn_Featured";
        public const string UiNameBtnCharacter = "TabContent/btn_Character";
        public const string UiNameImgFirstRechargeOnBtn = "SwitchLayout/Layout/btn_FirstRecharge/img_FirstRecharge";
        public const string UiNameImgFeaturedOnBtn = "TabContent/btn_Featured/img_Featured";
        public const string UiNameImgCharacterOnBtn = "img_Character";
        public const string UiNameTxtFirstRechargeTitle = "txt_FirstRechargeTitle";
        public const string UiNameTxtFeaturedTitle = "txt_FeaturedTitle";
        public const string UiNameTxtCharacterTitle = "img_Character/txt_CharacterTitle";
        public const string UiNameImgTitleBox1 = "img_title_box_1";
        public const string UiNameImgTitleBox2 = "img_title_box_2";
        public const string UiNameImgTitleBox1Light = "img_title_box_1_light";
        public const string UiNameImgTitleBox2Light = "img_title_box_2_light";

        // ---- 角色 view 專屬物件名 ----
        public const string UiNameImgPageBg = "img_PageBg";
        public const string UiNameImgPromo = "img_Promo";
        public const string UiNameTxtCharacterName = "txt_CharacterName";
        public const string UiNameTxtHeader = "txt_Header";
        public const string UiNameTxtCharacterTag = "txt_CharacterTag";
        public const string UiNameTxtSub = "txt_Sub";
        public const string UiNameTxtContent = "txt_Content";

        // ---- 角色 text 固定顯示 LocKey ----
        public const string LocKeyCharacterHeader = "7169";
        public const string LocKeyCharacterSub = "7170";
        public const string LocKeyCharacterTag = "7171";
        public const string LocKeyCharacterContent = "7172";

        // ---- UI 物件路徑（Lobbyitem_detail.prefab）----
        public const string UiNameItemDetail = "ItemDetail";
        public const string UiNameStarField = "StarField";
        public const string UiNameBtnDetailClose = "btn_DetailClose";
        public const string UiNameTxtDetailTitle = "txt_DetailTitle";
        public const string UiNameImgDetailFrame = "img_DetailFrame";
        public const string UiNameImgDetailIcon = "img_DetailIcon";
        public const string UiNameTxtDetailName = "txt_DetailName";
        public const string UiNameTxtDetailTip = "txt_DetailTip";
        public const string UiNameTxtDetailCloseHint = "txt_DetailCloseHint";

        // ---- 首充禮包頁專屬 ----
        public const string UiNameImgFirstTitle = "img_title";

        // ---- 主題禮包頁專屬 ----
        public const string UiNameTxtTopicTitle = "img_title_box/txt_Title";

        // ---- 角色禮包頁專屬 ----
        public const string UiNameCharacterGiftInfo1 = "CharacterGiftInfo_1";
        public const string UiNameCharacterGiftInfo2 = "CharacterGiftInfo_2";

        // ---- 共用 scroll / grid ----
        public const string UiNameTopicScroll = "TopicScroll";
        public const string UiNameContent = "Content";  // scroll 內容容器
        public const string UiNameLayout = "Layout";    // Content 下的 grid 佈局

        // ---- 主題禮包 item prefab (LobbyTopicGiftItem) 物件名 ----
        public const string UiNameImgBg = "img_BG";
        public const string UiNameImgBlock = "img_Block";
        public const string UiNameImgLock = "img_lock";
        public const string UiNameImgTime = "img_Time";
        public const string UiNameTxtTime = "txt_Time";
        public const string UiNameTxtPrice = "txt_Price";
        public const string UiNameTxtUnit = "txt_Unit";
        public const string UiNameTxtSoldOut = "txt_SoldOut";
        public const string UiNameTxtNameCurrent = "txt_NameCurrent";
        public const string UiNameTxtOriginalPrice = "txt_OriginalPrice";
        public const string UiNameBtnBuy = "btn_Buy";
        public const string UiNameTxtBuy = "txt_Buy";

        // ---- Sprite key 命名規則 ----
        public const string SpritePrefixTab = "limited_time_pack_";
        public const string SpriteSuffixOn = "_on";
        public const string SpriteSuffixOff = "_off";
        public const string SpriteSuffixUiBk = "_ui_bk";
        public const string SpriteKeyFirst = "first";

        // Tab slot X 偏移（選中時 X += 12）
        public const float TabSelectedOffsetX = 12f;

        // Tab 切換層圖尾綴與節點名：`_base` = 底板；`_icon` = 圖示。
        public const string SpriteSuffixTabBase = "_base";
        public const string SpriteSuffixTabIcon = "_icon";
        public const string UiNameImgTabBase = "img_TabBase";
        public const string UiNameImgTabIcon = "img_TabIcon";
        public const string UiNameImgTabLight = "img_TabLight";

        /// <summary>1 個 tab 狀態切換層的 base / icon 位置（root 本地座標）。onIconX 為 NaN 時沿用 iconX。</summary>
        public readonly struct TabLayerLayout
        {
            /// <summary>
            /// Four local positions per tab: the base and icon layers, each in the selected (On)
            /// and unselected (Off) state.
            /// </summary>
            public readonly Vector2 OnBase;
            public readonly Vector2 OffBase;
            public readonly Vector2 OnIcon;
            public readonly Vector2 OffIcon;
            /// <summary>
            /// OffBase is always (-24, -21) and OffIcon is always (iconX, -9), whatever arguments
            /// are passed. Only the On positions and the icon X vary. NewStyleLayout(88) gives
            /// OnBase (-24, -19), OnIcon (89, -8) and OffIcon (88, -9). The "013" entry passes no
            /// onIconX, so NaN keeps its OnIcon X at 105 rather than the 106 NewStyleLayout would
            /// give. TabLayoutDefault gives OnIcon and OffIcon both at x 88.
            /// </summary>
            public TabLayerLayout(float iconX, float onBaseX = -33f, float onBaseY = -28f, float onIconY = -9f, float onIconX = float.NaN)
            {
                OnBase = new Vector2(onBaseX, onBaseY);
                OffBase = new Vector2(-24f, -21f);
                // NaN is the "not given" marker here, because a plain default number could not
                // tell an omitted argument from a real coordinate.
                OnIcon = new Vector2(float.IsNaN(onIconX) ? iconX : onIconX, onIconY);
                OffIcon = new Vector2(iconX, -9f);
            }
        }

        /// <summary>new 樣式的版面：icon off x=iconX，on x=iconX+1。</summary>
        private static TabLayerLayout NewStyleLayout(float iconX = 88f) => new TabLayerLayout(iconX, -24f, -19f, -8f, iconX + 1f);

        public const int TabScrollFadeHeight = 56;
        public const int TabScrollLeftBleed = 96;

        /// <summary>未列於設定表時使用的 tab 圖層位置。</summary>
        public static readonly TabLayerLayout TabLayoutDefault = new TabLayerLayout(88f, -33f, -28f, -9f);

        /// <summary>各商店 tab 圖層位置設定表。</summary>
        public static readonly Dictionary<string, TabLayerLayout> TabLayouts = new Dictionary<string, TabLayerLayout>
        {
            { SpriteKeyFirst, new TabLayerLayout(113f, -34f, -29f, -9f) },
            { "001", new TabLayerLayout(88f, -33f, -28f, -9f) },
            { "002", new TabLayerLayout(94f, -33f, -28f, -9f) },
            { "003", new TabLayerLayout(88f, -33f, -28f, -9f) },
            { "004", new TabLayerLayout(88f, -33f, -28f, -9f) },
            { "007", new TabLayerLayout(88f, -33f, -28f, -9f) },
            { "009", new TabLayerLayout(90f, -33f, -28f, -9f) },
            // new 樣式
            { "005", NewStyleLayout() },
            { "006", NewStyleLayout() },
            { "008", NewStyleLayout() },
            { "010", NewStyleLayout() },
            { "011", NewStyleLayout() },
            { "012", NewStyleLayout() },
            { "013", new TabLayerLayout(105f, -24f, -19f, -8f) },
            { "014", NewStyleLayout() },
            { "015", NewStyleLayout() },
            { "016", NewStyleLayout() },
        };

        /// <summary>Tab 底板選中彈跳動畫：時長、關鍵時間點與位移、貝茲控制點。</summary>
        public const float TabBounceDuration = 0.4f;
        /// <summary>
        /// TabBounceKeyTimes and TabBounceKeyOffsets pair by index and both hold five entries. The
        /// times run from 0 to 1 and the offsets start and end at 0, so the base ends where it
        /// started. The two Bezier points are control points whose endpoints are not stored here.
        /// </summary>
        public static readonly float[] TabBounceKeyTimes = { 0f, 0.24f, 0.48f, 0.73f, 1f };
        public static readonly float[] TabBounceKeyOffsets = { 0f, 22.68f, -2.7f, 5.4f, 0f };
        public static readonly Vector2 TabBounceBezierP1 = new Vector2(0.18f, 0.72f);
        public static readonly Vector2 TabBounceBezierP2 = new Vector2(0.3f, 1f);

        // 角色頁背景 sprite key
        public const string SpritePrefixCharacterBg = "time_pack_";
        public const string SpriteSuffixBg1 = "_bg1";
        public const string SpriteSuffixBg2 = "_bg2";
        public const string SpriteSuffixPageBg = "_bg";

        // 角色 tab 圖層節點（5 層順序）與對應尾綴
        public static readonly string[] CharacterLayerNodes =
        {
            "img_Line", "img_Veil", UiNameImgCharacterOnBtn, "img_Fade", "img_NameBar"
        };
        /// <summary>
        /// CharacterLayerSuffixes must stay in the same order and length as CharacterLayerNodes,
        /// because entries pair by index, e.g. "img_Line" with "_line".
        /// CharacterLayerIndexCharacter (2) selects UiNameImgCharacterOnBtn and "_char". Reordering
        /// either array breaks that index.
        /// </summary>
        public static readonly string[] CharacterLayerSuffixes =
        {
            "_line", "_veil", "_char", "_fade", "_name"
        };
        /// <summary>角色圖層索引 2（img_Character 圖層）。</summary>
        public const int CharacterLayerIndexCharacter = 2;

        // Sprite atlas/bundle key 常數
        public const string SpriteKeySet1 = "limited_time_pack_set_1";
        public const string SpriteKeySet2 = "limited_time_pack_set_2";
        public const string SpriteKeyPromo = "limited_time_pack_promo";
        public const string SpriteKeyFirstTitle = "limited_time_pack_first_title";
        public const string SpriteSuffixLight = "_light";
        public const string SpriteFallbackSuffixTw = "_tw";

        // 各商店主色 palette hex
        public const string HexColor001 = "#F73D1B";
        public const string HexColor002 = "#CD7F10";
        public const string HexColor003 = "#7E60FF";
        public const string HexColor004 = "#8D8D8D";
        public const string HexColor007 = "#B62DFC";
        public const string HexColor009 = "#2486E2";

        // 各商店標籤色
        public const string TagHexColor001 = "#E891B3";
        public const string TagHexColor002 = "#BCA077";
        public const string TagHexColor003 = "#B79BD9";
        public const string TagHexColor004 = "#B4CDD9";
        public const string TagHexColor007 = "#969BE1";
        public const string TagHexColor009 = "#7DBDDC";

        // 各商店描邊色
        public const string OutlineHexFirstRecharge = "#5A2E14";
        public const string OutlineHexColor001 = "#720D33";
        public const string OutlineHexColor002 = "#72380D";
        public const string OutlineHexColor003 = "#4C1F7A";
        public const string OutlineHexColor004 = "#656565";
        public const string OutlineHexColor007 = "#42238E";
        public const string OutlineHexColor009 = "#1F3B7A";

        public const int CountThousandThreshold = 1000;

        // 主題頁預載商品數
        public const int TopicItemPreloadCount = 10;
        // 角色頁 actor 物件池大小與縮放
        public const int AwardActorPoolSize = 10;
        public const float AwardActorScale = 1f;
        // 捲動判斷誤差
        public const float MeterEdgeThreshold = 0.01f;
        public const float MeterScrollEpsilon = 1f;
        // 倒數每秒更新一次，共用同一個 WaitForSeconds。
        public const float CountdownTickSeconds = 1f;
        /// <summary>
        /// One WaitForSeconds instance is reused for every one-second yield, so no new object is
        /// allocated on each tick.
        /// </summary>
        public static readonly WaitForSeconds CountdownTickWait = new WaitForSeconds(CountdownTickSeconds);
        // 購買按鈕點擊冷卻，避免重複送單。
        public const float BuyClickCooldown = 1f;

        // 無剩餘時間時的顯示。
        public const string CountdownZeroDigit = "00 : 00 : 00";
        // {d:D2} : {h:D2} : {m:D2}
        public const string CountdownDigitFormat = "{0:D2} : {1:D2} : {2:D2}";
        /// <summary>
        /// CountdownDigitFormat pads each of three ints to two digits, e.g. 1, 5, 9 gives "01 : 05
        /// : 09", the same shape as CountdownZeroDigit. This zero string uses unit characters
        /// instead of colons.
        /// </summary>
        public const string CountdownZeroChinese = "00時00分00秒";

        // ---- 首充禮包的本地化 ----
        public static string TitleTextFirstRecharge => LocalizationMGR.Inst.GetLocalizedString("7173");
        public static string FirstRechargeBuyTextFormat => LocalizationMGR.Inst.GetLocalizedString("7105");

        // 首充購買按鈕文字格式（{0} = 價格）；取不到有效格式時依語系 fallback。
        private const string LocKeyFirstRechargeBuyLocalizedFormat = "7175";
        private const string FirstRechargeBuyLocalizedFallbackZh = "只要 {0}";
        private const string FirstRechargeBuyLocalizedFallbackEn = "Only {0}";
        /// <summary>
        /// The string this returns is meant for string.Format with the price as argument 0. The
        /// check below makes sure the result always contains that slot.
        /// </summary>
        public static string FirstRechargeBuyLocalizedTextFormat
        {
            get
            {
                string fmt = LocalizationMGR.Inst.GetLocalizedString(LocKeyFirstRechargeBuyLocalizedFormat);
                // A localized string is used only if it is non-empty and contains "{0}". A missing
                // key or a translation without the placeholder falls through to a built-in format,
                // so the price is never silently dropped.
                if (!string.IsNullOrEmpty(fmt) && fmt.Contains(PricePlaceholder))
                {
                    return fmt;
                }
                // The fallback is chosen by IsCjkLocale: the Chinese text for CJK locales, the
                // English text for all others.
                return LocalizationMGR.IsCjkLocale ? FirstRechargeBuyLocalizedFallbackZh : FirstRechargeBuyLocalizedFallbackEn;
            }
        }
        // 真錢價格格式（{0} = 價格）；取不到有效格式時用 fallback。
        private const string LocKeyRealMoneyPriceFormat = "7147";
        private const string RealMoneyPriceFormatFallback = "NT$ {0}";
        public static string RealMoneyPriceFormat
        {
            get
            {
                string fmt = LocalizationMGR.Inst.GetLocalizedString(LocKeyRealMoneyPriceFormat);
                // This uses the same validity rule as the first-recharge format: non-empty and
                // containing PricePlaceholder. Otherwise the single fixed fallback is returned,
                // whatever the locale.
                if (!string.IsNullOrEmpty(fmt) && fmt.Contains(PricePlaceholder))
                {
                    return fmt;
                }
                return RealMoneyPriceFormatFallback;
            }
        }
        /// <summary>
        /// Both format getters test for this exact text, so changing it changes which localized
        /// strings they accept.
        /// </summary>
        public const string PricePlaceholder = "{0}";
        // 假收據內容
        public const string FakeReceiptToken = "ThisIsFakeReceiptData";
        // 售完文字
        public static string TextSoldOut => LocalizationMGR.Inst.GetLocalizedString("154");
        // 主題頁標題
        public static string TitleTextTopic => LocalizationMGR.Inst.GetLocalizedString("7104");
        public static string TitleTextItemDetail => LocalizationMGR.Inst.GetLocalizedString("8183");
        public static string HintTextTapToClose => LocalizationMGR.Inst.GetLocalizedString("825");

        // ---- 共用 helper ----
        // text 值空時略過（保留 prefab 預設值）。
        public static void ApplyText(UnityEngine.UI.Text text, string value)
        {
            // Both a null Text and a null or empty value are ignored. A failed lookup therefore
            // leaves the prefab's own text in place instead of blanking it.
            if (text != null && !string.IsNullOrEmpty(value))
            {
                text.text = value;
            }
        }

        // ---- 購買錯誤 Tips 本地化 ----
        // 付款失敗
        public static string TipPurchaseFail => LocalizationMGR.Inst.GetLocalizedString("162");
        // 缺少商品代碼
        public static string TipPurchaseFailNoProductCode => LocalizationMGR.Inst.GetLocalizedString("7106");
        // 訂單號為空
        public static string TipOrderIdEmpty => LocalizationMGR.Inst.GetLocalizedString("7107");
    }
}
