/*
 * QA frame that toggles a test flag, stored in PlayerPrefs as 1 or 0, and shows or hides a
 * supplied block object. Initialize builds the frame and adds both rows. The toggle row's label is
 * kept and rewritten from the stored flag on every ShowCanvas and after each toggle.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Utility
{
    /// <summary>
    /// QA「測試角色」：開關存在 PlayerPrefs；調整頁可切換開關與遮罩（Block）。
    /// </summary>
    public class QA_BackgroundTest : QA_CodeFrame
    {
        private const string PREFS_TEST_ON = "QA_BackgroundTestOn";

        private GameObject _block;
        private Text _toggleText;

        protected override string Title => "測試角色調整";

        public static bool IsTestOn() => PlayerPrefs.GetInt(PREFS_TEST_ON, 0) == 1;

        public static void SetTestOn(bool isOn)
        {
            PlayerPrefs.SetInt(PREFS_TEST_ON, isOn ? 1 : 0);
            // Saving at once writes the flag to disk instead of waiting for the application to
            // quit.
            PlayerPrefs.Save();
        }

        public void Initialize(GameObject template, GameObject back, GameObject block)
        {
            _block = block;
            Build(template, back);
            _toggleText = AddRow("Button_TestOn", "", () =>
            {
                SetTestOn(!IsTestOn());
                Refresh();
            });
            AddRow("Button_Block", "遮罩：切換", () =>
            {
                if (_block != null) _block.SetActive(!_block.activeSelf);
            });
        }

        public override void ShowCanvas()
        {
            base.ShowCanvas();
            Refresh();
        }

        private void Refresh()
        {
            if (_toggleText != null) _toggleText.text = IsTestOn() ? "測試角色：開" : "測試角色：關";
        }
    }
}
