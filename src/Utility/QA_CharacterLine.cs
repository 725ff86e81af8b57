/*
 * Dev panel that sends a ChapterCharacterDone request tagged "QA", using the chapter ID from field
 * A and an ID range built from fields B and C. Visibility is switched through the assigned
 * CanvasGroup, and hiding also empties all three fields. SetDone sends the request, hides the
 * panel and then fires actionCloseDone. Close fires actionClose before hiding.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utility.Singleton;

namespace Utility
{
    public class QA_CharacterLine : MonoBehaviour
    {
        public CanvasGroup canvasGroup;

        public Action actionClose;
        public Action actionCloseDone;

        public InputField inputField_A;
        public InputField inputField_B;
        public InputField inputField_C;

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
            this.inputField_C.text = "";

            this.canvasGroup.alpha = 0;
            this.canvasGroup.blocksRaycasts = false;
            this.canvasGroup.interactable = false;
        }

        public void Close()
        {
            actionClose?.Invoke();
            HideCanvas();
        }

        public void SetDone()
        {
          string chapterID = this.inputField_A.text;
          
          // If B or C is empty, nothing is sent, but the panel still hides and fires
          // actionCloseDone. int.Parse throws on non-numeric text, before the panel hides.
          if ((this.inputField_B.text != "") &&
            (this.inputField_C.text != ""))
          {
            int inputStart = int.Parse(this.inputField_B.text);
            int inputEnd = int.Parse(this.inputField_C.text);

            List<int> itemIdArray = new List<int>();

            // Examples: B=5 and C=8 give [5,6,7,8]; B=8 and C=5 give [8]; B=5 and C=5 give [5].
            // Texts that differ but parse equal, such as "05" and "5", also give one entry because
            // end is not greater than start.
            if (this.inputField_B.text != this.inputField_C.text)
            {
              if (inputEnd > inputStart)
              {
                int i = 0;

                for (int idIndex = 0; idIndex <= inputEnd - inputStart; ++idIndex)
                {
                  if ((inputStart + i) > inputEnd)
                    break;

                  itemIdArray.Add(inputStart + i);
                  ++i;
                }
              }
              else
              {
                itemIdArray.Add(inputStart);
              }
            }
            else
            {
              itemIdArray.Add(inputStart);
            }

            Singleton<ClientSend>.Inst.ChapterCharacterDone(chapterID, itemIdArray, "QA");
          }

          this.HideCanvas();

          actionCloseDone?.Invoke();
        }
    }
}
