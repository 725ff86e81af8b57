/*
 * Holds a power level and a percent and draws them into a fill image and a level text.
 * RestorePower and SetPower both route through SetData, which stores the values and redraws, and
 * SetPower uses only its after values. A separate flashing image is switched by SetSkillEnergy,
 * and Reset only turns that image off, leaving level and percent as they were.
 */
using UnityEngine;
using UnityEngine.UI;
using Utility;
using Utility.Other;

namespace GameCharacter
{
    /// <summary>
    /// 能量條：等級與百分比；教學時可閃爍
    /// </summary>
    public class EnergyBarPowerManage : CharacterModule
    {
        private Image _imgPower;
        private Text _txtPowerLevel;
        private GameObject _objFlashing;
        private int _level;
        private float _percent;

        public int Level => _level;

        public override void Initialization()
        {
            base.Initialization();
            _imgPower = Utilities.Select(RootTransformCache, transform, "img_Power")?.GetComponent<Image>();
            _txtPowerLevel = Utilities.Select(RootTransformCache, transform, "txt_PowerLevel")?.GetComponent<Text>();
            _objFlashing = Utilities.Select(RootTransformCache, transform, "img_PowerFlashing");
        }

        public void SetData(int level, float percent) { _level = level; _percent = percent; Refresh(); }

        public void RestorePower(int level, float percent) => SetData(level, percent);

        public void SetPower(int beforeLevel, float beforePercent, int afterLevel, float afterPercent) => SetData(afterLevel, afterPercent);

        public void SetSkillEnergy(bool isFlashing)
        {
            if (_objFlashing != null) _objFlashing.SetActive(isFlashing);
        }

        public void Reset()
        {
            SetSkillEnergy(false);
        }

        private void Refresh()
        {
            // Percent is on a 0 to 100 scale: 45 fills 0.45, and 130 clamps to a full bar.
            if (_imgPower != null) _imgPower.fillAmount = Mathf.Clamp01(_percent / 100f);
            if (_txtPowerLevel != null) _txtPowerLevel.text = $"{_level}";
        }
    }
}
