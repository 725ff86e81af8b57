/*
 * Dev panel whose one action sends a skill level-up request for every character in the cached
 * character list. For each character ID it collects every skill in the cached skill groups with
 * that CharacterID, each with Crystal 0. It sends one CharacterSkillLevelUp request per character,
 * tagged "QA", then hides and fires actionCloseDone. The input field is only cleared on hide;
 * LevelUp never reads it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utility.Singleton;

namespace Utility
{
    public class QA_LevelUp : MonoBehaviour
    {
        public CanvasGroup canvasGroup;

        public Action actionClose;
        public Action actionCloseDone;

        public InputField inputField_A;

        public void ShowCanvas()
        {
            this.canvasGroup.alpha = 1.0f;
            this.canvasGroup.blocksRaycasts = true;
            this.canvasGroup.interactable = true;
        }

        public void HideCanvas()
        {
            this.inputField_A.text = "";

            this.canvasGroup.alpha = 0;
            this.canvasGroup.blocksRaycasts = false;
            this.canvasGroup.interactable = false;
        }

        public void Close()
        {
            actionClose?.Invoke();
            HideCanvas();
        }


        public void LevelUp()
        {
            List<int> idList = new List<int>();
            foreach (CharacterDataInfo data in Singleton<CacheData>.Inst.CharacterListInfo.Characters)
            {
                idList.Add(data.CharacterID);
            }

            foreach (int characterID in idList)
            {
                List<CharacterSkillLevelUpItem> skillArray = new List<CharacterSkillLevelUpItem>();

                // Every group with a matching CharacterID is merged into one list. A character
                // with no matching group still gets a request, with an empty list.
                foreach (SkillsObj skillGroup in Singleton<CacheData>.Inst.SkillListInfo.Skills)
                {
                    if (skillGroup.CharacterID == characterID)
                    {
                        foreach (SkillsInfo info in skillGroup.Datas)
                        {
                            CharacterSkillLevelUpItem data = new CharacterSkillLevelUpItem();
                            data.SkillID = info.ID;
                            data.Crystal = 0;

                            skillArray.Add(data);
                        }
                    }
                }


                Singleton<ClientSend>.Inst.CharacterSkillLevelUp(characterID, skillArray, true, "QA");
            }

            HideCanvas();

            actionCloseDone?.Invoke();
        }
    }
}
