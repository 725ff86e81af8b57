/*
 * Builds a dev-menu panel in code that lists battle backgrounds and sets
 * GameBackgroundEvent.OverrideSceneID when a row is clicked. Initialize must run first and builds
 * only once: it creates the panel, a header with a close button and a scroll list, then hides
 * everything. ShowCanvas activates the panel and rebuilds the rows on every open, so the list
 * always matches the scene table and the override at that moment. A row click writes the override,
 * fires actionChanged and rebuilds the rows so the highlight moves. The close button hides the
 * panel and then fires actionClose.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utility.Singleton;
using Utility.UI;

namespace Utility
{
    /// <summary>
    /// 開發選單「戰鬥場景」：覆寫戰鬥背景所用的 SceneID。
    ///
    ///   GameBackgroundEvent.OverrideSceneID != 0
    ///       戰鬥一律用這個 SceneID 的背景。
    ///   == 0
    ///       依關卡決定。
    ///
    /// 行為：點哪一列 → 覆蓋值改成那個 ID，並重建列表。
    /// 面板在 Initialize 時以程式建出。
    /// </summary>
    public class QA_BattleScene : MonoBehaviour
    {
        /// <summary>
        /// Panel size in canvas units. The scroll area is inset 16 on the sides and bottom and 116
        /// at the top, which leaves 868 by 1268 for rows (900 − 32, 1400 − 16 − 116).
        /// </summary>
        private const float PANEL_WIDTH  = 900f;
        private const float PANEL_HEIGHT = 1400f;
        /// <summary>
        /// Each row gets this height through its LayoutElement. With 10 spacing and 4 padding, n
        /// rows make the content 120n − 2 tall, so 10 rows (1198) fit and 11 rows (1318) start to
        /// scroll.
        /// </summary>
        private const float ROW_HEIGHT   = 110f;

        /// <summary>
        /// Unselected rows get a faint tint and the selected row a stronger blue. Every row is
        /// recreated on each rebuild, so the tint always follows the current override.
        /// </summary>
        static readonly Color ROW_COLOR          = new Color(1f, 1f, 1f, 0.05f);
        static readonly Color ROW_SELECTED_COLOR = new Color(0.35f, 0.6f, 1f, 0.45f);

        /// <summary>
        /// actionClose fires after the close button has hidden the panel. actionChanged fires after
        /// a row click has written the new override.
        /// </summary>
        public Action actionClose;
        public Action actionChanged;

        private GameObject  _buttonTemplate;
        private Font        _font;
        private CanvasGroup _canvasGroup;
        private Transform   _listContent;
        /// <summary>
        /// Set on the first Initialize call, so later calls return without building a second panel
        /// on the same object.
        /// </summary>
        private bool        _built;

        /// <summary>
        /// closeTemplate is optional. When it is null, BuildCloseButton makes a 100×100 red square
        /// with a ✕ label instead.
        /// </summary>
        public void Initialize(GameObject buttonTemplate, GameObject closeTemplate = null)
        {
            if (_built) return;
            _built = true;

            _buttonTemplate = buttonTemplate;
            // The font is taken from the first Text found under the button template, inactive
            // children included. Without one, the built-in LegacyRuntime font is used.
            _font           = ResolveFont(buttonTemplate);
            _canvasGroup    = EnsureCanvasGroup();

            GameObject panel = BuildPanel();
            BuildHeader(panel, closeTemplate);
            _listContent = BuildScroll(panel.transform);

            // The panel ends hidden, both deactivated and zeroed through the CanvasGroup. No rows
            // exist until ShowCanvas.
            HideCanvas();
        }

        public void ShowCanvas()
        {
            // Rows are rebuilt after activation on every open, so an override changed elsewhere
            // while the panel was closed shows up here.
            gameObject.SetActive(true);
            SetVisible(true);
            RebuildRows();
        }

        public void HideCanvas()
        {
            // Hiding both ways means a plain SetActive(true) from elsewhere still leaves the panel
            // invisible and blocking no input. ShowCanvas turns both back on.
            gameObject.SetActive(false);
            SetVisible(false);
        }

        /// <summary>主選單那顆按鈕顯示什麼（跟著現在測的那一個）。</summary>
        public static string CurrentLabel()
        {
            // A value of 0 means no override. Otherwise the override is looked up in the scene
            // table. An ID the table does not hold, for example 999, is shown as the raw number
            // "999".
            int sceneID = GameBackgroundEvent.OverrideSceneID;
            if (sceneID == 0)
            {
                return "依關卡";
            }

            SceneClass scene = Singleton<SceneTable>.Inst.FindDataByID(sceneID);
            return scene == null ? sceneID.ToString() : scene.BACKGROUND_ID;
        }

        private GameObject BuildPanel()
        {
            GameObject panel = NewUINode("Panel", transform);
            RectTransform rect = panel.transform as RectTransform;
            rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.pivot     = new Vector2(0.5f, 0.5f);
            rect.sizeDelta = new Vector2(PANEL_WIDTH, PANEL_HEIGHT);

            Image image = panel.AddComponent<Image>();
            image.color = new Color(0.09f, 0.08f, 0.16f, 0.95f);

            return panel;
        }

        private void BuildHeader(GameObject panel, GameObject closeTemplate)
        {
            GameObject title = NewUINode("txt_Title", panel.transform);
            RectTransform titleRect = title.transform as RectTransform;
            titleRect.anchorMin = new Vector2(0f, 1f);
            titleRect.anchorMax = new Vector2(1f, 1f);
            titleRect.pivot     = new Vector2(0.5f, 1f);
            // The title band runs from 10 to 100 units below the panel top. Its right edge stops
            // 120 short of the panel edge to leave room for the close button.
            titleRect.offsetMin = new Vector2(24f, -100f);
            titleRect.offsetMax = new Vector2(-120f, -10f);

            Text text = title.AddComponent<Text>();
            ApplyText(text, "戰鬥場景（BACKGROUND_ID）", 40, TextAnchor.MiddleLeft);

            BuildCloseButton(panel, closeTemplate);
        }

        private void BuildCloseButton(GameObject panel, GameObject closeTemplate)
        {
            GameObject closeButton;
            ClickEvent click;

            // The template copy loses its Button component, so clicks are handled only by the
            // ClickEvent set up at the end of this method. Destroy takes effect at the end of the
            // frame.
            if (closeTemplate != null)
            {
                closeButton = UnityEngine.Object.Instantiate(closeTemplate, panel.transform);
                closeButton.SetActive(true);

                Button buttonComponent = closeButton.GetComponent<Button>();
                if (buttonComponent != null)
                {
                    UnityEngine.Object.Destroy(buttonComponent);
                }
            }
            else
            {
                closeButton = NewUINode("Button_Close", panel.transform);
                (closeButton.transform as RectTransform).sizeDelta = new Vector2(100f, 100f);

                Image closeImage = closeButton.AddComponent<Image>();
                closeImage.color = new Color(0.72f, 0.18f, 0.18f, 0.92f);

                GameObject label = NewUINode("Text", closeButton.transform);
                StretchFull(label.transform as RectTransform);
                Text text = label.AddComponent<Text>();
                ApplyText(text, "✕", 48, TextAnchor.MiddleCenter);
                text.raycastTarget = false;
            }

            // Both branches meet here. The button is renamed, pinned 8 and 4 units in from the
            // top-right corner and scaled by 0.7, so the 100×100 fallback shows as 70×70.
            closeButton.name = "Button_Close";
            RectTransform closeRect = closeButton.transform as RectTransform;
            closeRect.anchorMin = closeRect.anchorMax = new Vector2(1f, 1f);
            closeRect.pivot            = new Vector2(1f, 1f);
            closeRect.anchoredPosition = new Vector2(-8f, -4f);
            closeRect.localScale       = Vector3.one * 0.7f;

            // A ClickEvent already on the template copy is reused. OnClickCall is overwritten
            // either way.
            click = closeButton.GetComponent<ClickEvent>();
            if (click == null)
            {
                click = closeButton.AddComponent<ClickEvent>();
            }
            click.OnClickCall = OnClickBack;
        }

        private Transform BuildScroll(Transform parent)
        {
            // 近乎透明的那層是 ScrollRect 的落點，不能關 raycast。
            GameObject scroll = NewUINode("Scroll", parent);
            RectTransform scrollRect = scroll.transform as RectTransform;
            StretchFull(scrollRect);
            scrollRect.offsetMin = new Vector2(16f, 16f);
            scrollRect.offsetMax = new Vector2(-16f, -116f);

            Image scrollImage = scroll.AddComponent<Image>();
            scrollImage.color = new Color(0f, 0f, 0f, 0.004f);

            ScrollRect scrollComponent = scroll.AddComponent<ScrollRect>();

            GameObject viewport = NewUINode("Viewport", scroll.transform);
            RectTransform viewportRect = viewport.transform as RectTransform;
            StretchFull(viewportRect);
            // RectMask2D clips rows that have scrolled outside the viewport.
            viewport.AddComponent<RectMask2D>();

            GameObject content = NewUINode("Content", viewport.transform);
            RectTransform contentRect = content.transform as RectTransform;
            // Content is anchored to the top edge at full width. The ContentSizeFitter sets its
            // height from the layout's preferred size, so it grows downward as rows are added.
            contentRect.anchorMin = new Vector2(0f, 1f);
            contentRect.anchorMax = new Vector2(1f, 1f);
            contentRect.pivot     = new Vector2(0.5f, 1f);
            contentRect.offsetMin = Vector2.zero;
            contentRect.offsetMax = Vector2.zero;

            VerticalLayoutGroup layout = content.AddComponent<VerticalLayoutGroup>();
            layout.spacing                = 10f;
            layout.padding                = new RectOffset(4, 4, 4, 4);
            layout.childForceExpandWidth  = true;
            layout.childForceExpandHeight = false;
            layout.childControlWidth      = true;
            layout.childControlHeight     = true;

            ContentSizeFitter fitter = content.AddComponent<ContentSizeFitter>();
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            scrollComponent.viewport           = viewportRect;
            scrollComponent.content            = contentRect;
            scrollComponent.horizontal         = false;
            scrollComponent.vertical           = true;
            // Clamped stops dragging past either end. Content shorter than the viewport stays at
            // the top.
            scrollComponent.movementType       = ScrollRect.MovementType.Clamped;
            scrollComponent.scrollSensitivity  = 40f;

            return content.transform;
        }

        private void RebuildRows()
        {
            // Destroy removes the old rows at the end of the frame, so during that frame the new
            // rows are appended after them.
            for (int i = _listContent.childCount - 1; i >= 0; i--)
            {
                UnityEngine.Object.Destroy(_listContent.GetChild(i).gameObject);
            }

            int current = GameBackgroundEvent.OverrideSceneID;

            // 先列「不覆寫」：測完要放回去得一鍵回到 0。
            BuildRow("不覆寫（依關卡）", 0, current == 0);

            // 每個 BACKGROUND_ID 只列第一個用到它的 SceneID。
            HashSet<string> seen = new HashSet<string>();
            foreach (SceneClass scene in Singleton<SceneTable>.Inst.GetAllScenes())
            {
                if (string.IsNullOrEmpty(scene.BACKGROUND_ID) || !seen.Add(scene.BACKGROUND_ID))
                {
                    continue;
                }

                BuildRow(string.Format("{0}\u3000（SceneID {1}）", scene.BACKGROUND_ID, scene.SCENE_ID),
                         scene.SCENE_ID, scene.SCENE_ID == current);
            }
        }

        private void BuildRow(string label, int sceneID, bool selected)
        {
            // Row_0 is the no-override row. Every other row is named after its SceneID.
            GameObject row = NewUINode($"Row_{sceneID}", _listContent);
            Image rowImage = row.AddComponent<Image>();
            rowImage.color = selected ? ROW_SELECTED_COLOR : ROW_COLOR;

            LayoutElement layout = row.AddComponent<LayoutElement>();
            layout.preferredHeight = ROW_HEIGHT;

            GameObject textNode = NewUINode("Text", row.transform);
            RectTransform textRect = textNode.transform as RectTransform;
            StretchFull(textRect);
            textRect.offsetMin = new Vector2(24f, 0f);

            Text text = textNode.AddComponent<Text>();
            // The selected row also gets a "● " prefix, so it stays visible apart from its colour.
            ApplyText(text, selected ? "● " + label : label, 32, TextAnchor.MiddleLeft);
            text.raycastTarget = false;

            // Each row's lambda captures its own sceneID parameter, so a click always reports that
            // row's ID.
            row.AddComponent<ClickEvent>().OnClickCall = () => OnClickScene(sceneID);
        }

        private void OnClickScene(int sceneID)
        {
            // The override is stored on GameBackgroundEvent, not on this panel, so it still
            // applies after the panel closes.
            GameBackgroundEvent.OverrideSceneID = sceneID;
            actionChanged?.Invoke();
            RebuildRows();
        }

        private void OnClickBack()
        {
            HideCanvas();
            actionClose?.Invoke();
        }

        private void ApplyText(Text text, string content, int fontSize, TextAnchor anchor)
        {
            text.text   = content;
            text.font   = _font;
            text.fontSize = fontSize;
            text.alignment = anchor;
            text.color  = Color.white;
            // Overflow on both axes means long labels are neither wrapped nor cut by the text
            // rect.
            text.horizontalOverflow = HorizontalWrapMode.Overflow;
            text.verticalOverflow   = VerticalWrapMode.Overflow;
        }

        private static Font ResolveFont(GameObject template)
        {
            if (template != null)
            {
                Text existing = template.GetComponentInChildren<Text>(true);
                if (existing != null && existing.font != null)
                {
                    return existing.font;
                }
            }

            return Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        }

        private static GameObject NewUINode(string nodeName, Transform parent)
        {
            // The node is created with a RectTransform. SetParent with worldPositionStays false
            // keeps the local layout values that callers set next.
            GameObject node = new GameObject(nodeName, typeof(RectTransform));
            node.transform.SetParent(parent, false);
            return node;
        }

        private static void StretchFull(RectTransform rect)
        {
            // A null rect is ignored, which matters for callers that pass an `as RectTransform`
            // cast.
            if (rect == null)
            {
                return;
            }

            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.pivot     = new Vector2(0.5f, 0.5f);
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
        }

        private void SetVisible(bool visible)
        {
            // Creates the CanvasGroup on demand if SetVisible runs before Initialize has set the
            // field.
            if (_canvasGroup == null)
            {
                _canvasGroup = EnsureCanvasGroup();
            }

            _canvasGroup.alpha          = visible ? 1f : 0f;
            _canvasGroup.blocksRaycasts = visible;
            _canvasGroup.interactable   = visible;
        }

        private CanvasGroup EnsureCanvasGroup()
        {
            CanvasGroup group = GetComponent<CanvasGroup>();
            if (group == null)
            {
                group = gameObject.AddComponent<CanvasGroup>();
            }

            return group;
        }
    }
}
