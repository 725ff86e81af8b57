/*
 * Base for QA frames built entirely in code. Build adds a title text, a close control and a
 * content container with a vertical layout, then hides the frame. The close control is cloned from
 * a template or made as a plain text glyph. AddRow clones the row template into that container.
 * Buttons on cloned objects are destroyed, and clicks go through ClickEvent instead. Subclasses
 * must call Build before AddRow, because AddRow needs the template and container that Build sets.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Utility.UI;

namespace Utility
{
    /// <summary>
    /// 以程式建出的 QA 全螢幕框：標題、關閉鍵、一列列按鈕（從選單按鈕樣板複製）。
    /// 關閉 → HideCanvas 後 actionClose（回 QA 母頁）。
    /// </summary>
    public abstract class QA_CodeFrame : MonoBehaviour
    {
        public Action actionClose;
        public Action actionCloseAll;
        public Action actionHideQA;
        public Action actionShowQA;

        private GameObject _template;
        private Transform _content;
        private bool _built;

        protected abstract string Title { get; }

        /// <summary>只建一次；之後的呼叫略過</summary>
        protected void Build(GameObject template, GameObject closeTemplate)
        {
            // Later calls change nothing, even when they pass other templates.
            if (_built) return;
            _built = true;
            _template = template;

            var title = new GameObject("txt_Title", typeof(RectTransform), typeof(Text));
            title.transform.SetParent(transform, false);
            title.GetComponent<Text>().text = Title;

            GameObject close = closeTemplate != null ? Instantiate(closeTemplate, transform) : new GameObject("Button_Close", typeof(RectTransform), typeof(Text));
            // Needed for the newly created object; a template clone is reparented to the same
            // frame with its local values kept.
            close.transform.SetParent(transform, false);
            close.name = "Button_Close";
            close.SetActive(true);
            var button = close.GetComponent<Button>();
            if (button != null) Destroy(button);
            if (closeTemplate == null) close.GetComponent<Text>().text = "✕";
            var click = close.GetComponent<ClickEvent>() ?? close.AddComponent<ClickEvent>();
            click.OnClickCall = () =>
            {
                HideCanvas();
                actionClose?.Invoke();
            };

            var content = new GameObject("Content", typeof(RectTransform), typeof(VerticalLayoutGroup));
            content.transform.SetParent(transform, false);
            _content = content.transform;
            HideCanvas();
        }

        /// <summary>加一列按鈕，回傳其文字（無樣板時不建）</summary>
        protected Text AddRow(string name, string label, Action onClick)
        {
            // Without a template no row is created and callers receive null, so they must check
            // the returned text.
            if (_template == null) return null;
            var row = Instantiate(_template, _content);
            row.name = name;
            row.SetActive(true);
            var button = row.GetComponent<Button>();
            if (button != null) Destroy(button);
            var text = row.GetComponentInChildren<Text>(true);
            if (text != null) text.text = label;
            (row.GetComponent<ClickEvent>() ?? row.AddComponent<ClickEvent>()).OnClickCall = onClick;
            return text;
        }

        public virtual void ShowCanvas()
        {
            gameObject.SetActive(true);
            SetVisible(true);
        }

        public void HideCanvas()
        {
            // HideCanvas both deactivates the object and clears the CanvasGroup, so only
            // ShowCanvas brings the frame back.
            gameObject.SetActive(false);
            SetVisible(false);
        }

        private void SetVisible(bool visible)
        {
            // The CanvasGroup is optional; without one, only the object's active state changes.
            var group = GetComponent<CanvasGroup>();
            if (group == null) return;
            group.alpha = visible ? 1f : 0f;
            group.blocksRaycasts = visible;
            group.interactable = visible;
        }
    }
}
