/*
 * QA main menu. Awake gives each entry button a click handler that passes its paired value to
 * action, and visibility is switched through the CanvasGroup.
 */
using System;
using UnityEngine;
using Utility.Extensions;
using Utility.UI;

namespace Utility
{
    /// <summary>
    /// QA 母頁：每個入口按鈕點下時以它的值呼叫 action（CanvasQA 依值開子畫面）。
    /// entryButtons 與 entryValues 一一對應。
    /// </summary>
    public class QA_Menu : MonoBehaviour
    {
        public CanvasGroup canvasGroup;
        public GameObject[] entryButtons;
        public string[] entryValues;

        public Action<string> action;

        private void Awake()
        {
            // Only index pairs present in both arrays are wired; extra buttons or values are
            // ignored.
            for (int i = 0; i < entryButtons.Length && i < entryValues.Length; i++)
            {
                // Copying into a local gives each closure its own value instead of sharing the
                // loop variable.
                string value = entryValues[i];
                entryButtons[i].GetOrAddComponent<ClickEvent>().OnClickCall = () => action?.Invoke(value);
            }
        }

        public void ShowCanvas()
        {
            canvasGroup.alpha = 1.0f;
            canvasGroup.blocksRaycasts = true;
            canvasGroup.interactable = true;
        }

        public void HideCanvas()
        {
            canvasGroup.alpha = 0;
            canvasGroup.blocksRaycasts = false;
            canvasGroup.interactable = false;
        }
    }
}
