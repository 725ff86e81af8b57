/*
 * Dev panel that starts one of three tutorial flows. Awake finds buttons by child name and
 * attaches ClickEvent handlers, silently skipping any name that has no matching child. Each
 * handler asks BaseCreate to clone its guide. The callback then looks up the created canvas
 * through BaseServiceLocator, restarts it and fires actionCloseAll. Showing and hiding go through
 * this object's CanvasGroup and do nothing if there is none.
 */
using System;

using UnityEngine;

using Utility.Singleton;
using Utility.UI;
using Utility.Extensions;

namespace Utility
{
    public class QA_GuideFrame : MonoBehaviour
    {
        public Action actionCloseAll;

        private CanvasGroup _canvasGroup;

        private void Awake()
        {
            _canvasGroup = GetComponent<CanvasGroup>();

            WireButton("Button_Guide", OnClickGuide);
            WireButton("Button_RankGuide", OnClickRankGuide);
            WireButton("Button_ExtherGuide", OnClickExtherGuide);
            // The close button only hides the panel and does not fire actionCloseAll.
            WireButton("Button_GuideClose", HideCanvas);
        }

        public void ShowCanvas()
        {
            SetVisible(true);
        }

        public void HideCanvas()
        {
            SetVisible(false);
        }

        private void SetVisible(bool visible)
        {
            if (_canvasGroup == null)
            {
                _canvasGroup = GetComponent<CanvasGroup>();
            }

            if (_canvasGroup == null)
            {
                return;
            }

            _canvasGroup.alpha = visible ? 1f : 0f;
            _canvasGroup.blocksRaycasts = visible;
            _canvasGroup.interactable = visible;
        }

        private void OnClickGuide()
        {
            Singleton<BaseCreate>.Inst.CloneGuide(() =>
            {
                // If the service is not registered, `?.` skips the restart, but actionCloseAll
                // still fires.
                MonoSingleton<BaseServiceLocator>.Inst.GetService<CanvasGuide>()?.RestartForQa();
                actionCloseAll?.Invoke();
            });
        }

        private void OnClickRankGuide()
        {
            Singleton<BaseCreate>.Inst.CloneRankingGuide(() =>
            {
                MonoSingleton<BaseServiceLocator>.Inst.GetService<CanvasRankingGuide>()?.ShowFromStart();
                actionCloseAll?.Invoke();
            });
        }

        private void OnClickExtherGuide()
        {
            Singleton<BaseCreate>.Inst.CloneEsterGuide(() =>
            {
                MonoSingleton<BaseServiceLocator>.Inst.GetService<CanvasEsterGuide>()?.ShowFromStart();
                actionCloseAll?.Invoke();
            });
        }

        private void WireButton(string name, Action onClick)
        {
            GameObject button = FindChildByName(gameObject, name);
            if (button != null)
            {
                // An existing ClickEvent is reused, and assigning OnClickCall replaces any earlier
                // handler.
                button.GetOrAddComponent<ClickEvent>().OnClickCall = onClick;
            }
        }

        private static GameObject FindChildByName(GameObject root, string name)
        {
            if (root == null)
            {
                return null;
            }

            // The search covers the root itself and inactive children. With duplicate names, the
            // first match in hierarchy order wins.
            Transform[] children = root.GetComponentsInChildren<Transform>(true);
            for (int i = 0; i < children.Length; i++)
            {
                if (children[i].name == name)
                {
                    return children[i].gameObject;
                }
            }

            return null;
        }
    }
}
