/*
 * Shows a temporary shield value taken from the TemporaryShield string, hides the text when no
 * shield is present, and colors it by whether a skill supplied it. Refresh reads the current
 * string, so it must follow any change to the field.
 */
using UnityEngine;
using UnityEngine.UI;
using Utility;
using Utility.Other;

namespace GameCharacter
{
    /// <summary>
    /// 臨時護盾數字："-1" 表示沒有臨時護盾（隱藏）；技能給的護盾用技能色
    /// </summary>
    public class TemporaryShieldModule : CharacterModule
    {
        public string TemporaryShield = "-1";
        [SerializeField] private Color _defaultColor = Color.white;
        [SerializeField] private Color _skillColor = Color.yellow;
        private Text _txtTmpShield;

        public override void Initialization()
        {
            base.Initialization();
            _txtTmpShield = Utilities.Select(RootTransformCache, transform, "txt_TmpShield")?.GetComponent<Text>();
        }

        public void SetTextColor(int skillID)
        {
            if (_txtTmpShield != null) _txtTmpShield.color = skillID > 0 ? _skillColor : _defaultColor;
        }

        public void Reset()
        {
            TemporaryShield = "-1";
            Refresh();
        }

        public void Refresh()
        {
            if (_txtTmpShield == null) return;
            // A string such as 12 is shown, while -1, any other negative number, or text that does
            // not parse hides the field.
            bool has = float.TryParse(TemporaryShield, out float value) && value >= 0;
            _txtTmpShield.gameObject.SetActive(has);
            _txtTmpShield.text = has ? TemporaryShield : "";
        }
    }
}
