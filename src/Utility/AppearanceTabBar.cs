using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utility.Extensions;

namespace Utility
{
    /// <summary>
    /// 換色/動作/特效裝扮類型切換列。
    /// </summary>
    public sealed class AppearanceTabBar
    {
        public static readonly bool Enabled =
#if APPEARANCE_TABS
            true;
#else
            false;
#endif

        private const float SelectedFontSize = 46f;
        private const float NormalFontSize = 36f;
        private const float TabSpacing = 24f;
        private const float MaxRowWidth = 610f;

        private static readonly Color SelectedColor = Color.white;
        private static readonly Color NormalColor = new Color(0.7f, 0.7f, 0.7f, 1f);

        private const string TabNodeNameFormat = "txt_tab_{0}";

        private readonly List<AppearanceTab> _tabs = new List<AppearanceTab>();

        // 每一項 tab 的文字元件，和標題放在同一排
        private readonly List<Text> _tabTexts = new List<Text>();

        private AppearanceTab _current = AppearanceTab.Skin;

        // 整排起始 x，直接取原本 SkinTitle 的座標
        private float _startX;

        public void Build(Text skinTitle, System.Action<AppearanceTab> onSelect)
        {
            _tabTexts.Clear();
            _tabs.Clear();
            if (skinTitle == null)
            {
                return;
            }

            _tabs.Add(AppearanceTab.Skin);
            _tabs.Add(AppearanceTab.VictoryPose);
            _tabs.Add(AppearanceTab.MatchEffect);

            _startX = skinTitle.rectTransform.anchoredPosition.x;
            Transform titleParent = skinTitle.transform.parent;

            for (int i = 0; i < _tabs.Count; i++)
            {
                Text t;
                if (i == 0)
                {
                    t = skinTitle;
                }
                else
                {
                    GameObject go = Object.Instantiate(skinTitle.gameObject, titleParent);
                    go.name = string.Format(TabNodeNameFormat, _tabs[i]);
                    var localize = go.GetComponent<UnityEngine.Localization.Components.LocalizeStringEvent>();
                    if (localize != null) { localize.enabled = false; UnityEngine.Object.Destroy(localize); }
                    t = go.GetComponent<Text>();
                }

                t.raycastTarget = true;

                AppearanceTab tab = _tabs[i];
                t.gameObject.GetOrAddComponent<UI.ClickEventWithSound>().OnClickCall = () =>
                {
                    if (tab == _current)
                    {
                        return;
                    }

                    onSelect?.Invoke(tab);
                };

                _tabTexts.Add(t);
            }
        }

        public void RefreshLabels()
        {
            // 標題(index 0)沿用原本的本地化文字，只更新其他標籤
            for (int i = 1; i < _tabTexts.Count; i++)
            {
                _tabTexts[i].text = GetTabName(_tabs[i]);
            }

            Layout();
        }

        public void SetSelected(AppearanceTab tab)
        {
            _current = tab;
            Layout();
        }

        public static string GetTabName(AppearanceTab tab)
        {
            switch (tab)
            {
                case AppearanceTab.VictoryPose:
                    // 勝利動作
                    return FallbackText.Get("14029", "勝利動作", "胜利动作", "Victory Poses");
                case AppearanceTab.MatchEffect:
                    // 配對特效
                    return FallbackText.Get("14031", "配對特效", "配对特效", "Match Effects");
                default:
                    return string.Empty;
            }
        }

        // 先用完整字級量出整排寬度，超過上限就等比例縮小再排（更長的文字同樣適用）
        private void Layout()
        {
            if (_tabTexts.Count == 0)
            {
                return;
            }

            float scale = 1f;
            float width = MeasureRow(1f);
            if (width > MaxRowWidth && width > 0f)
            {
                scale = MaxRowWidth / width;
                MeasureRow(scale);
            }

            float x = _startX;
            for (int i = 0; i < _tabTexts.Count; i++)
            {
                RectTransform rect = _tabTexts[i].rectTransform;
                float w = _tabTexts[i].preferredWidth;
                rect.sizeDelta = new Vector2(w, rect.sizeDelta.y);
                rect.anchoredPosition = new Vector2(x, rect.anchoredPosition.y);
                x += w + TabSpacing * scale;
            }
        }

        // 套用所有文字的字級與顏色，回傳整排估算寬度
        private float MeasureRow(float scale)
        {
            float total = 0f;
            for (int i = 0; i < _tabTexts.Count; i++)
            {
                bool selected = _tabs[i] == _current;
                Text t = _tabTexts[i];
                t.fontSize = Mathf.Max(1, Mathf.RoundToInt((selected ? SelectedFontSize : NormalFontSize) * scale));
                t.color = selected ? SelectedColor : NormalColor;

                total += t.preferredWidth;
                if (i > 0)
                {
                    total += TabSpacing * scale;
                }
            }
            return total;
        }
    }
}
