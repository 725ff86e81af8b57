/*
 * Dev panel that opens a skill demo for the character ID in field A and the skill ID in field B.
 * DemoSkill does nothing unless both fields have text. It asks LobbyCreate to clone the demo, and
 * its callback triggers SkillDemoEvent ShowCanvas with the two numbers. The panel then hides and
 * fires actionCloseDone.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Utility.Singleton;

namespace Utility
{
    public class QA_DemoSkill : MonoBehaviour
    {
        public CanvasGroup canvasGroup;

        public Action actionClose;
        public Action actionCloseDone;

        public InputField inputField_A;
        public InputField inputField_B;

        public void ShowCanvas()
        {
            this.canvasGroup.alpha = 1.0f;
            this.canvasGroup.blocksRaycasts = true;
            this.canvasGroup.interactable = true;
        }

        public void HideCanvas()
        {
            this.inputField_A.text = "";
            this.inputField_B.text = "";

            this.canvasGroup.alpha = 0;
            this.canvasGroup.blocksRaycasts = false;
            this.canvasGroup.interactable = false;
        }

        public void Close()
        {
            actionClose?.Invoke();
            HideCanvas();
        }


        public void DemoSkill()
        {
            if (this.inputField_A.text == "")
                return;
            if (this.inputField_B.text == "")
                return;

            // int.Parse throws on non-numeric text, which leaves the panel open and sends nothing.
            int characterID = int.Parse(this.inputField_A.text);
            int skillID = int.Parse(this.inputField_B.text);

            // Both IDs are captured in the callback. HideCanvas runs right after CloneSkillDemo
            // returns, whether or not the callback has run yet.
            Singleton<LobbyCreate>.Inst.CloneSkillDemo(() => { SkillDemoEvent.Trigger(SkillDemoEventType.ShowCanvas, characterID, skillID); });

            HideCanvas();

            actionCloseDone?.Invoke();
        }
    }
}
