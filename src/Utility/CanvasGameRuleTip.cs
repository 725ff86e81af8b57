/*
 * Rule tip for the current battle. A GameRuleTipEvent or the close button shows or hides it, and
 * every show rebuilds the text from the rules of GameData's current scene.
 */
using System.Linq;
using QUAMEDOR;
using UnityEngine.UI;
using Utility.Event;
using Utility.Localization;
using Utility.Other;
using Utility.UI;

namespace Utility
{
    /// <summary>
    /// 對戰規則提示：列出目前場景的規則（SceneTable.GetRules）
    /// </summary>
    public class CanvasGameRuleTip : BaseUIController, IEventListener<GameRuleTipEvent>
    {
        private Text _txtRule;

        public void OnEventTrigger(GameRuleTipEvent events)
        {
            switch (events.Type)
            {
                case GameRuleTipEventType.ShowCanvas:
                    ShowCanvas();
                    break;
                case GameRuleTipEventType.HideCanvas:
                    HideCanvas();
                    break;
            }
        }

        protected override void InitializeUI()
        {
            base.InitializeUI();
            _txtRule = Utilities.Select(RootTransformCache, transform, "txt_Rule").GetComponent<Text>();
        }

        protected override void InitializeUIClickEvent()
        {
            base.InitializeUIClickEvent();
            // The close button calls HideCanvas directly instead of going through an event.
            Utilities.Select(RootTransformCache, transform, "btn_Close").AddComponent<ClickEventWithSound>().OnClickCall = HideCanvas;
        }

        protected override void RegisterEvent()
        {
            base.RegisterEvent();
            EventMGR.Subscribe<GameRuleTipEvent>(this);
        }

        protected override void UnregisterEvent()
        {
            base.UnregisterEvent();
            EventMGR.UnSubscribe<GameRuleTipEvent>(this);
        }

        protected override void InitializeData()
        {
            base.InitializeData();
            // Startup calls HideCanvas, not ShowCanvas, so no rule lookup happens before the first
            // show.
            HideCanvas();
        }

        /// <summary>
        /// Because the refresh lives in the ShowCanvas override, any caller that shows the canvas
        /// gets freshly localized rules. The base show runs first, then each rule key is localized
        /// and the results are joined one per line.
        /// </summary>
        public override void ShowCanvas()
        {
            base.ShowCanvas();
            var rules = SceneTable.Inst.GetRules(GameData.Inst.SceneID);
            _txtRule.text = string.Join("\n", rules.Select(key => LocalizationMGR.Inst.GetLocalizedString(key)));
        }
    }
}
