/*
 * Displays a level number in the child text txt_Level, found once in Initialization;
 * SetLevelImmediate stops any DOTween tween on that text's transform and writes the number
 * directly, and does nothing if the text was not found.
 */
using DG.Tweening;
using UnityEngine.UI;
using Utility;
using Utility.Other;

namespace GameCharacter
{
    /// <summary>
    /// 能量等級表現；SetLevelImmediate 不播動畫直接套用
    /// </summary>
    public class CharacterInfoAnimationModule : CharacterModule
    {
        private Text _txtLevel;

        public override void Initialization()
        {
            base.Initialization();
            _txtLevel = Utilities.Select(RootTransformCache, transform, "txt_Level")?.GetComponent<Text>();
        }

        public void SetLevelImmediate(int level)
        {
            if (_txtLevel == null) return;
            _txtLevel.transform.DOKill();
            _txtLevel.text = $"{level}";
        }
    }
}
