/*
 * Dev panel that opens the get-character screen, either for one ID or for a fixed list of IDs. In
 * both cases the screen's completion callback fires actionCloseAll and then hides this panel.
 * Visibility is switched through the assigned CanvasGroup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utility.Singleton;

namespace Utility
{
    public class QA_GetCharacter : MonoBehaviour
    {
        public CanvasGroup canvasGroup;

        public Action actionClose;
        public Action actionCloseAll;

        public void ShowCanvas()
        {
            this.canvasGroup.alpha = 1.0f;
            this.canvasGroup.blocksRaycasts = true;
            this.canvasGroup.interactable = true;
        }

        public void HideCanvas()
        {
            this.canvasGroup.alpha = 0;
            this.canvasGroup.blocksRaycasts = false;
            this.canvasGroup.interactable = false;
        }

        public void Close()
        {
            actionClose?.Invoke();
            HideCanvas();
        }

        public void ClickCharacterID(int id)
        {
            // Passing null as the list asks for the single-ID form. This panel stays visible until
            // the callback runs.
            Singleton<UICreationService>.Inst.OpenGetCharacter(id, null, () =>
            {
                actionCloseAll?.Invoke();
                HideCanvas();
            });
        }

        public void ClickCharacterAll()
        {
            List<int> characterIds = new List<int>
      {
        100001,
        100002,
        100003,
        100004,
        100007,
        100009,
        100010,
        100012,
        100013
      };

            // The starting ID is the first entry of the list built above.
            Singleton<UICreationService>.Inst.OpenGetCharacter(100001, characterIds, () =>
            {
                actionCloseAll?.Invoke();
                HideCanvas();
            });
        }
    }
}
