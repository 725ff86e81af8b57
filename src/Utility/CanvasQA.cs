/*
 * Runs the in-game QA panel: a root menu whose entries are partly placed in the scene and partly
 * cloned at startup from the Button_Societies template into MenuLayout, then grouped into
 * categories. InitializeUIClickEvent wires the scene buttons and runs the builders that create
 * runtime frames and entries, and it must end with BuildMenuCategories, because grouping only sees
 * entries that already exist. Sub-pages report back through actionClose, which returns to the menu
 * via OpenMenu, or through actionCloseAll/actionCloseDone, which hide everything via CloseQA.
 * LobbyEvent ShowQA and KickOut open and close the whole panel. Most entries open a sub-frame,
 * flip a static test switch and relabel their own button, or close the panel and hand off to a
 * lobby screen, the analytics service or the broadcast handler.
 */
using System.Collections.Generic;
using Lobby;
using UnityEngine;
using UnityEngine.UI;
using Utility.Event;
using Newtonsoft.Json.Linq;
using Utility.Extensions;
using Utility.Other;
using Utility.ServiceLocator;
using Utility.Singleton;
using Utility.UI;
using BaseService;
using Game.AOT;


namespace Utility
{
    /// <summary>
    ///  QA Menu
    /// </summary>
    public class CanvasQA:BaseUIController , IEventListener<LobbyEvent>
    {
        /// <summary>
        /// Sub-page controllers assigned in the scene. CloseQA and the InitializeUI router call
        /// every one except qA_Awards and qA_Robot without null checks, so those must be set before
        /// InitializeData runs.
        /// </summary>
        public QA_Menu qA_Menu;
        public QA_Tutorial qA_Tutorial;
        public QA_GetCharacter qA_GetCharacter;
        public QA_RankScore qA_RankScore;
        public QA_Awards qA_Awards;
        public QA_MainLine qA_MainLine;
        public QA_CharacterLine qA_CharacterLine;
        public QA_LevelUp qA_LevelUp;
        public QA_DemoSkill qA_DemoSkill;
        public QA_AppleSandbox qA_AppleSandbox;
        public QA_PendingOrder qA_PenddingOrder;
        public QA_Robot qA_Robot;
        /// <summary>
        /// Frames found or created at runtime by the Ensure methods. Each stays null when its
        /// builder returns early, for example when the GuideFrame child is missing or the
        /// environment is not allowed, which is why every use of them is null-checked.
        /// </summary>
        private QA_GuideFrame _qaGuideFrame;
        private QA_ShaderTransition _qaShaderTransition;
        private QA_ThemeMiniGame _qaThemeMiniGame;
        private QA_SeasonRelay _qaSeasonRelay;
        private QA_SeasonTeamVs _qaSeasonTeamVs;
        private QA_SeasonDiceMap _qaSeasonDiceMap;
        private QA_BackgroundTest _qaBackgroundTest;
        /// <summary>
        /// Label Text returned by CreateMenuEntry for the background test toggle, rewritten from
        /// static state so the button shows the current setting. It is null when the entry could
        /// not be cloned.
        /// </summary>
        private Text _backgroundTestToggleText;
        private QA_BattleScene _qaBattleScene;
        private QA_MonsterTest _qaMonsterTest;
        /// <summary>
        /// Labels of the battle scene, FPS and battle test tool entries, filled by
        /// RefreshBattleToolTexts. Each one is null when EnsureBattleTools could not clone its
        /// entry.
        /// </summary>
        private Text _battleSceneText;
        private Text _fpsToggleText;
        private Text _battleTestToolText;
        /// <summary>
        /// Label of the marquee test entry; it names what the next click will send.
        /// </summary>
        private Text _maintainMarqueeText;
        /// <summary>
        /// Cycles 0 → 1 → 2 → 0: 0 sends the long text, 1 the short text and 2 a cancel. It is
        /// instance state, so a new controller starts again at 0.
        /// </summary>
        private int _maintainMarqueeStep;
        /// <summary>
        /// Title given to active MenuLayout entries that no MenuCategories row names. That category
        /// is always appended after the table's categories.
        /// </summary>
        private const string MenuCategoryOthers = "其他";
        /// <summary>
        /// Created once by BuildMenuCategories and moved to the top of MenuLayout. Its non-null
        /// value also marks the categories as built, and ShowMenuCategory does nothing while it is
        /// null.
        /// </summary>
        private GameObject _menuBackButton;
        /// <summary>
        /// Category buttons, visible only in the root view.
        /// </summary>
        private readonly List<GameObject> _menuCategoryButtons = new List<GameObject>();
        /// <summary>
        /// Maps each category title to the entry objects it shows. A category gets a key only when
        /// at least one of its entries was found.
        /// </summary>
        private readonly Dictionary<string, List<GameObject>> _menuCategoryEntries = new Dictionary<string, List<GameObject>>();
        /// <summary>
        /// Row order sets the order of the category buttons. Entries inside a category keep their
        /// existing sibling position in MenuLayout, because ShowMenuCategory only toggles them
        /// active. A name listed in two rows goes only to the first row that claims it.
        /// </summary>
        private static readonly (string Title, string[] Entries)[] MenuCategories =
        {
            ("引導／教學", new[] { "Button_Tutorial", "Button_EnterGuide", "Button_CampusTour" }),
            ("劇情／關卡", new[] { "Button_MainLine", "Button_CharacterLine", "Button_Sp1" }),
            ("角色／帳號", new[] { "Button_GetCharacter", "Button_LevelUp", "Button_DemoSkill", "Button_StudentSkill", "Button_RankScore", "Button_Awards" }),
            ("社團", new[] { "Button_Societies", "Button_SocietiesNews", "Button_SocietiesInfo", "Button_SocietiesWeekPrize" }),
            ("主題季", new[] { "Button_SeasonHome", "Button_SeasonDiceMap", "Button_SeasonRelay", "Button_SeasonTeamVs", "Button_ThemeMiniGame", "Button_LobbyBgmFake" }),
            ("戰鬥", new[] { "Button_BattleScene", "Button_FpsToggle", "Button_BattleTestTool", "Button_MonsterTest", "Button_Robot" }),
            ("儲值／訂單", new[] { "Button_SendSandBox", "Button_PenddingSandBox" }),
            ("系統", new[] { "Button_Chat", "Button_MaintainMarquee", "Button_BackgroundTestToggle", "Button_BackgroundTestEdit", "Button_CrashlyticsCrash", "Button_CrashlyticsException", "Button_AnalyticsDebugTest", "Button_AnalyticsBotFlag", "Button_AnalyticsInternalFlag", "Button_AnalyticsFakeProps", "Button_ShaderTransition", "Button_SupportCenter", "Button_QALogout" })
        };

        /// <summary>
        /// Reacts to lobby events: KickOut hides the panel and its sub-pages, ShowQA reopens it.
        /// Any other event type is ignored.
        /// </summary>
        public void OnEventTrigger(LobbyEvent events)
        {
            switch (events.Type)
            {
                case LobbyEventType.KickOut:
                    CloseQA();
                    break;
                case LobbyEventType.ShowQA:
                    // Resets to the root category view before showing, so reopening never lands
                    // inside the category that was open last time.
                    ShowMenuCategory(null);
                    OpenMenu();
                    ShowCanvas();
                    break;
            }
        }

        /// <summary>
        /// Routes the labels reported by qA_Menu to sub-pages. The menu is hidden first for every
        /// value, so a sub-page shows on its own. Coming back goes through that page's actionClose,
        /// which SubscribeQAEvents points at OpenMenu.
        /// </summary>
        protected override void InitializeUI()
        {
            base.InitializeUI();
            qA_Menu.action = (value) =>
            {
                qA_Menu.HideCanvas();
                switch (value)
                {
                    case "新手教學":
                    {
                        qA_Tutorial.ShowCanvas();
                        break;
                    }
                    case "獲得角色":
                        qA_GetCharacter.ShowCanvas();
                        break;
                    case "排位積分":
                        qA_RankScore.ShowCanvas();
                        break;
                    case "主線":
                        qA_MainLine.ShowCanvas();
                        break;
                    case "角色對話":
                        qA_CharacterLine.ShowCanvas();
                        break;
                    case "角色技能升級":
                        qA_LevelUp.ShowCanvas();
                        break;
                    case "DemoSkill":
                        qA_DemoSkill.ShowCanvas();
                        break;
                    case "AppleSandbox":
                        qA_AppleSandbox.ShowCanvas();
                        break;
                    case "PenddingOrder":
                        qA_PenddingOrder.ShowCanvas();
                        break;
                    case "Robot":
                        // Robot starts a game instead of opening a page. Its only registered way
                        // out is actionCloseAll, which closes the whole panel.
                        qA_Robot.EnterGame();
                        break;
                    case "轉場Shader":
                        // Null-checked because this frame exists only after EnsureShaderTransition
                        // has built it.
                        if (_qaShaderTransition != null)
                        {
                            _qaShaderTransition.ShowCanvas();
                        }
                        break;
                    case "客服中心":
                        // OpenSupportCenter closes the whole panel rather than leaving the menu
                        // behind.
                        OpenSupportCenter();
                        break;
                }
            };
        }

        /// <summary>
        /// Wires the scene buttons, then runs the builders that clone extra entries into
        /// MenuLayout. BuildMenuCategories has to stay last: it snapshots the active children of
        /// MenuLayout, so an entry added after it belongs to no category and stays visible in every
        /// view.
        /// </summary>
        protected override void InitializeUIClickEvent()
        {
            base.InitializeUIClickEvent();
            // GetOrAddComponent reuses a ClickEvent already on the button or adds one. Assigning
            // OnClickCall replaces any earlier handler instead of adding to it.
            Utilities.Select(RootTransformCache, transform, "Button_MenuClose").GetOrAddComponent<ClickEvent>().OnClickCall = CloseQA;
            Utilities.Select(RootTransformCache, transform, "Button_Chat").GetOrAddComponent<ClickEvent>().OnClickCall = ShowChatList;
            Utilities.Select(RootTransformCache, transform, "Button_Sp1").GetOrAddComponent<ClickEvent>().OnClickCall = ShowSP1;
            Utilities.Select(RootTransformCache, transform, "Button_StudentSkill").GetOrAddComponent<ClickEvent>().OnClickCall = ShowStudentSkill;
            Utilities.Select(RootTransformCache, transform, "Button_Societies").GetOrAddComponent<ClickEvent>().OnClickCall = ShowSocietiesInit;
            Utilities.Select(RootTransformCache, transform, "Button_SocietiesNews").GetOrAddComponent<ClickEvent>().OnClickCall = ShowSocietiesNews;
            Utilities.Select(RootTransformCache, transform, "Button_SocietiesInfo").GetOrAddComponent<ClickEvent>().OnClickCall = ShowSocietiesInfo;
            Utilities.Select(RootTransformCache, transform, "Button_EnterGuide").GetOrAddComponent<ClickEvent>().OnClickCall = OpenGuideFrame;
            // The guide frame is looked up now so that it is hidden and wired to CloseQA before
            // Button_EnterGuide can be clicked.
            EnsureGuideFrame();
            EnsureBackgroundTest();
            EnsureSocietiesWeekPrize();
            EnsureMaintainMarquee();
            EnsureSeasonDiceMap();
            EnsureSeasonHome();
            EnsureLobbyBgmFake();
            EnsureBattleTools();
            EnsureMonsterTest();
            EnsureCrashlyticsTest();
            EnsureAnalyticsTest();
            EnsureLogout();
            BuildMenuCategories();
        }

        /// <summary>
        /// Subscribes to LobbyEvent and hooks the sub-pages' exit callbacks. UnregisterEvent undoes
        /// both with the same delegates.
        /// </summary>
        protected override void RegisterEvent()
        {
            base.RegisterEvent();
            EventMGR.Subscribe<LobbyEvent>(this);
            SubscribeQAEvents();
        }

        protected override void UnregisterEvent()
        {
            base.UnregisterEvent();
            // The -= calls detach the handlers added in SubscribeQAEvents because method-group
            // delegates for the same target and method compare equal.
            EventMGR.UnSubscribe<LobbyEvent>(this);
            UnsubscribeQAEvents();
        }

        /// <summary>
        /// 子畫面的 返回 / 全部關閉 兩個出口：
        /// 返回 → 回到 QA 母頁，全部關閉 → 整個收掉。
        /// </summary>
        private void SubscribeQAEvents()
        {
            // Each sub-page is null-checked here, unlike in CloseQA, so a missing reference only
            // loses its callbacks.
            if (qA_Tutorial != null)
            {
                qA_Tutorial.actionClose += OpenMenu;
                qA_Tutorial.actionCloseAll += CloseQA;
            }
            if (qA_GetCharacter != null)
            {
                qA_GetCharacter.actionClose += OpenMenu;
                qA_GetCharacter.actionCloseAll += CloseQA;
            }
            if (qA_RankScore != null)
            {
                qA_RankScore.actionClose += OpenMenu;
                qA_RankScore.actionCloseAll += CloseQA;
            }
            // qA_Awards gets only a close-all hook; nothing here returns it to the menu.
            if (qA_Awards != null)
            {
                qA_Awards.actionCloseAll += CloseQA;
            }
            // MainLine, CharacterLine, LevelUp and DemoSkill report completion through
            // actionCloseDone instead of actionCloseAll; both end in CloseQA.
            if (qA_MainLine != null)
            {
                qA_MainLine.actionClose += OpenMenu;
                qA_MainLine.actionCloseDone += CloseQA;
            }
            if (qA_CharacterLine != null)
            {
                qA_CharacterLine.actionClose += OpenMenu;
                qA_CharacterLine.actionCloseDone += CloseQA;
            }
            if (qA_LevelUp != null)
            {
                qA_LevelUp.actionClose += OpenMenu;
                qA_LevelUp.actionCloseDone += CloseQA;
            }
            if (qA_DemoSkill != null)
            {
                qA_DemoSkill.actionClose += OpenMenu;
                qA_DemoSkill.actionCloseDone += CloseQA;
            }
            if (qA_AppleSandbox != null)
            {
                qA_AppleSandbox.actionClose += OpenMenu;
                qA_AppleSandbox.actionCloseAll += CloseQA;
            }
            if (qA_PenddingOrder != null)
            {
                qA_PenddingOrder.actionClose += OpenMenu;
                qA_PenddingOrder.actionCloseAll += CloseQA;
            }
            // qA_Robot gets only the close-all hook, which matches its EnterGame entry in
            // InitializeUI.
            if (qA_Robot != null)
            {
                qA_Robot.actionCloseAll += CloseQA;
            }
        }

        /// <summary>
        /// Mirror of SubscribeQAEvents. Each -= must name the same event and handler as its +=, or
        /// that delegate stays attached.
        /// </summary>
        private void UnsubscribeQAEvents()
        {
            if (qA_Tutorial != null)
            {
                qA_Tutorial.actionClose -= OpenMenu;
                qA_Tutorial.actionCloseAll -= CloseQA;
            }
            if (qA_GetCharacter != null)
            {
                qA_GetCharacter.actionClose -= OpenMenu;
                qA_GetCharacter.actionCloseAll -= CloseQA;
            }
            if (qA_RankScore != null)
            {
                qA_RankScore.actionClose -= OpenMenu;
                qA_RankScore.actionCloseAll -= CloseQA;
            }
            if (qA_Awards != null)
            {
                qA_Awards.actionCloseAll -= CloseQA;
            }
            if (qA_MainLine != null)
            {
                qA_MainLine.actionClose -= OpenMenu;
                qA_MainLine.actionCloseDone -= CloseQA;
            }
            if (qA_CharacterLine != null)
            {
                qA_CharacterLine.actionClose -= OpenMenu;
                qA_CharacterLine.actionCloseDone -= CloseQA;
            }
            if (qA_LevelUp != null)
            {
                qA_LevelUp.actionClose -= OpenMenu;
                qA_LevelUp.actionCloseDone -= CloseQA;
            }
            if (qA_DemoSkill != null)
            {
                qA_DemoSkill.actionClose -= OpenMenu;
                qA_DemoSkill.actionCloseDone -= CloseQA;
            }
            if (qA_AppleSandbox != null)
            {
                qA_AppleSandbox.actionClose -= OpenMenu;
                qA_AppleSandbox.actionCloseAll -= CloseQA;
            }
            if (qA_PenddingOrder != null)
            {
                qA_PenddingOrder.actionClose -= OpenMenu;
                qA_PenddingOrder.actionCloseAll -= CloseQA;
            }
            if (qA_Robot != null)
            {
                qA_Robot.actionCloseAll -= CloseQA;
            }
        }

        /// <summary>
        /// Calls CloseQA so the panel and every sub-page start hidden until a ShowQA event arrives.
        /// </summary>
        protected override void InitializeData()
        {
            base.InitializeData();
            CloseQA();
        }

        /// <summary>
        /// Hides the panel itself and the sub-pages it holds. Scene-assigned pages are hidden
        /// without a check, while runtime frames are null-checked because their builders may have
        /// returned early. Calling it while everything is already hidden only hides again.
        /// </summary>
        private void CloseQA()
        {
            HideCanvas();
            qA_Menu.HideCanvas();
            qA_Tutorial.HideCanvas();
            qA_GetCharacter.HideCanvas();
            qA_RankScore.HideCanvas();
            qA_MainLine.HideCanvas();
            qA_CharacterLine.HideCanvas();
            qA_LevelUp.HideCanvas();
            qA_DemoSkill.HideCanvas();
            qA_AppleSandbox.HideCanvas();
            qA_PenddingOrder.HideCanvas();
            if (_qaBackgroundTest != null)
            {
                _qaBackgroundTest.HideCanvas();
            }
            if (_qaThemeMiniGame != null)
            {
                _qaThemeMiniGame.HideCanvas();
            }
            if (_qaSeasonRelay != null)
            {
                _qaSeasonRelay.HideCanvas();
            }
            if (_qaSeasonTeamVs != null)
            {
                _qaSeasonTeamVs.HideCanvas();
            }
            if (_qaSeasonDiceMap != null)
            {
                _qaSeasonDiceMap.HideCanvas();
            }
            if (_qaBattleScene != null)
            {
                _qaBattleScene.HideCanvas();
            }
            if (_qaMonsterTest != null)
            {
                _qaMonsterTest.HideCanvas();
            }
            if (_qaGuideFrame != null)
            {
                _qaGuideFrame.HideCanvas();
            }
        }

        /// <summary>
        /// Shows the root menu and refreshes toggle labels whose static state may have changed
        /// while a sub-page was open. It does not reset the category view, so returning from a
        /// sub-page lands in the category it was opened from.
        /// </summary>
        private void OpenMenu()
        {
            qA_Menu.ShowCanvas();
            RefreshBackgroundTestToggleText();
            RefreshBattleToolTexts();
        }

        /// <summary>
        /// Closes the panel and asks LobbyCreate to clone the chat list. The list is shown from the
        /// completion callback, so the service lookup happens only after cloning finishes.
        /// </summary>
        private void ShowChatList()
        {
            CloseQA();
            LobbyCreate.Inst.CloneChatList(() =>
            {
                LobbyServiceLocator.Inst.GetService<CanvasChatList>().ShowCanvas();
            });
        }

        /// <summary>
        /// Closes the panel and hands off to SocietiesEntry.Open, with no clone step here.
        /// </summary>
        private void ShowSocietiesInit()
        {
            CloseQA();
            SocietiesEntry.Open();
        }

        /// <summary>
        /// After the clone callback fires, the news screen is opened on its chat tab.
        /// </summary>
        private void ShowSocietiesNews()
        {
            CloseQA();
            LobbyCreate.Inst.CloneSocietiesNews(() =>
            {
                SocietiesNewsEvent.Trigger(SocietiesNewsEventType.OpenNews, SocietiesNewsTab.Chat);
            });
        }

        /// <summary>
        /// Same pattern: close, clone, then raise OpenInfo once cloning reports completion.
        /// </summary>
        private void ShowSocietiesInfo()
        {
            CloseQA();
            LobbyCreate.Inst.CloneSocietiesInfo(() =>
            {
                SocietiesEvent.Trigger(SocietiesEventType.OpenInfo);
            });
        }

        /// <summary>
        /// Retries the lookup in case it failed during initialization. If GuideFrame still cannot
        /// be found, the click does nothing.
        /// </summary>
        private void OpenGuideFrame()
        {
            EnsureGuideFrame();
            _qaGuideFrame?.ShowCanvas();
        }

        /// <summary>
        /// Finds the scene child named GuideFrame and caches its QA_GuideFrame. When it is already
        /// cached the method returns at once, so repeated calls cost one null check.
        /// </summary>
        private void EnsureGuideFrame()
        {
            if (_qaGuideFrame != null)
            {
                return;
            }

            var frameObject = Utilities.Select(RootTransformCache, transform, "GuideFrame");
            if (frameObject == null)
            {
                return;
            }

            _qaGuideFrame = frameObject.GetComponent<QA_GuideFrame>();
            if (_qaGuideFrame != null)
            {
                // Assigned with = rather than +=, so running this again cannot stack duplicate
                // CloseQA handlers.
                _qaGuideFrame.actionCloseAll = CloseQA;
                _qaGuideFrame.HideCanvas();
            }
        }

        /// <summary>
        /// Builds the shader transition frame and a menu button that opens it. The frame is created
        /// even when MenuLayout or the template is missing; only the button is skipped then. Once
        /// the frame exists, later calls return immediately.
        /// </summary>
        private void EnsureShaderTransition()
        {
            if (_qaShaderTransition != null)
            {
                return;
            }

            var menuLayout = Utilities.Select(RootTransformCache, transform, "MenuLayout");
            var templateButton = Utilities.Select(RootTransformCache, transform, "Button_Societies");
            // A full-screen container: anchors 0..1 with zero offsets stretch it over the whole
            // parent, and SetAsLastSibling draws it above the panel's earlier children.
            var frameObject = new GameObject(
                "ShaderTransitionFrame",
                typeof(RectTransform),
                typeof(CanvasGroup));
            // Passing false keeps the local layout values instead of recomputing them to hold the
            // world position.
            frameObject.transform.SetParent(transform, false);
            var frameRect = frameObject.transform as RectTransform;
            frameRect.anchorMin = Vector2.zero;
            frameRect.anchorMax = Vector2.one;
            frameRect.offsetMin = Vector2.zero;
            frameRect.offsetMax = Vector2.zero;
            frameObject.transform.SetAsLastSibling();

            var backButton = Utilities.Select(RootTransformCache, transform, "Button_MenuClose");
            _qaShaderTransition = frameObject.AddComponent<QA_ShaderTransition>();
            _qaShaderTransition.Initialize(templateButton, backButton);
            _qaShaderTransition.actionClose = OpenMenu;

            if (menuLayout == null || templateButton == null)
            {
                return;
            }

            // These clone steps match CreateMenuEntry, written out inline: copy the template, drop
            // its Button, relabel the first Text, and route clicks through ClickEvent.
            var buttonObject = Instantiate(templateButton, menuLayout.transform);
            buttonObject.name = "Button_ShaderTransition";
            buttonObject.SetActive(true);
            var originalButton = buttonObject.GetComponent<Button>();
            if (originalButton != null)
            {
                // Destroy removes the component at the end of the current frame, not immediately.
                Destroy(originalButton);
            }
            var label = buttonObject.GetComponentInChildren<Text>(true);
            if (label != null)
            {
                label.text = "轉場Shader";
            }
            var clickEvent = buttonObject.GetComponent<ClickEvent>();
            if (clickEvent == null)
            {
                clickEvent = buttonObject.AddComponent<ClickEvent>();
            }
            clickEvent.OnClickCall = () =>
            {
                qA_Menu.HideCanvas();
                if (_qaShaderTransition != null)
                {
                    _qaShaderTransition.ShowCanvas();
                }
            };
        }

        /// <summary>
        /// Same frame pattern as the other builders. It also sets actionHideQA and actionShowQA, so
        /// the mini-game can hide this panel while it runs and bring it back afterwards.
        /// </summary>
        private void EnsureThemeMiniGame()
        {
            if (_qaThemeMiniGame != null)
            {
                return;
            }

            var menuLayout = Utilities.Select(RootTransformCache, transform, "MenuLayout");
            var templateButton = Utilities.Select(RootTransformCache, transform, "Button_Societies");
            var frameObject = new GameObject(
                "ThemeMiniGameFrame",
                typeof(RectTransform),
                typeof(CanvasGroup));
            frameObject.transform.SetParent(transform, false);
            var frameRect = frameObject.transform as RectTransform;
            frameRect.anchorMin = Vector2.zero;
            frameRect.anchorMax = Vector2.one;
            frameRect.offsetMin = Vector2.zero;
            frameRect.offsetMax = Vector2.zero;
            frameObject.transform.SetAsLastSibling();
            _qaThemeMiniGame = frameObject.AddComponent<QA_ThemeMiniGame>();

            // 不指定主題季（theme = null）
            _qaThemeMiniGame.Initialize(templateButton, null);
            _qaThemeMiniGame.actionClose = OpenMenu;
            _qaThemeMiniGame.actionHideQA = HideCanvas;
            _qaThemeMiniGame.actionShowQA = ShowCanvas;

            if (menuLayout == null || templateButton == null)
            {
                return;
            }

            CreateMenuEntry(menuLayout.transform, templateButton, "Button_ThemeMiniGame", "主題季小遊戲", () =>
            {
                qA_Menu.HideCanvas();
                if (_qaThemeMiniGame != null)
                {
                    _qaThemeMiniGame.ShowCanvas();
                }
            });
        }

        /// <summary>
        /// Same frame-and-entry pattern with hide/show hooks; Initialize receives only the template
        /// button.
        /// </summary>
        private void EnsureSeasonRelay()
        {
            if (_qaSeasonRelay != null)
            {
                return;
            }

            var menuLayout = Utilities.Select(RootTransformCache, transform, "MenuLayout");
            var templateButton = Utilities.Select(RootTransformCache, transform, "Button_Societies");
            var frameObject = new GameObject(
                "SeasonRelayFrame",
                typeof(RectTransform),
                typeof(CanvasGroup));
            frameObject.transform.SetParent(transform, false);
            var frameRect = frameObject.transform as RectTransform;
            frameRect.anchorMin = Vector2.zero;
            frameRect.anchorMax = Vector2.one;
            frameRect.offsetMin = Vector2.zero;
            frameRect.offsetMax = Vector2.zero;
            frameObject.transform.SetAsLastSibling();
            _qaSeasonRelay = frameObject.AddComponent<QA_SeasonRelay>();
            _qaSeasonRelay.Initialize(templateButton);
            _qaSeasonRelay.actionClose = OpenMenu;
            _qaSeasonRelay.actionHideQA = HideCanvas;
            _qaSeasonRelay.actionShowQA = ShowCanvas;

            if (menuLayout == null || templateButton == null)
            {
                return;
            }

            CreateMenuEntry(menuLayout.transform, templateButton, "Button_SeasonRelay", "主題季-角色接力", () =>
            {
                qA_Menu.HideCanvas();
                if (_qaSeasonRelay != null)
                {
                    _qaSeasonRelay.ShowCanvas();
                }
            });
        }

        /// <summary>
        /// Same frame-and-entry pattern as EnsureSeasonRelay, for the team versus page.
        /// </summary>
        private void EnsureSeasonTeamVs()
        {
            if (_qaSeasonTeamVs != null)
            {
                return;
            }

            var menuLayout = Utilities.Select(RootTransformCache, transform, "MenuLayout");
            var templateButton = Utilities.Select(RootTransformCache, transform, "Button_Societies");
            var frameObject = new GameObject(
                "SeasonTeamVsFrame",
                typeof(RectTransform),
                typeof(CanvasGroup));
            frameObject.transform.SetParent(transform, false);
            var frameRect = frameObject.transform as RectTransform;
            frameRect.anchorMin = Vector2.zero;
            frameRect.anchorMax = Vector2.one;
            frameRect.offsetMin = Vector2.zero;
            frameRect.offsetMax = Vector2.zero;
            frameObject.transform.SetAsLastSibling();
            _qaSeasonTeamVs = frameObject.AddComponent<QA_SeasonTeamVs>();
            _qaSeasonTeamVs.Initialize(templateButton);
            _qaSeasonTeamVs.actionClose = OpenMenu;
            _qaSeasonTeamVs.actionHideQA = HideCanvas;
            _qaSeasonTeamVs.actionShowQA = ShowCanvas;

            if (menuLayout == null || templateButton == null)
            {
                return;
            }

            CreateMenuEntry(menuLayout.transform, templateButton, "Button_SeasonTeamVs", "主題季-紅白對抗", () =>
            {
                qA_Menu.HideCanvas();
                if (_qaSeasonTeamVs != null)
                {
                    _qaSeasonTeamVs.ShowCanvas();
                }
            });
        }

        /// <summary>
        /// Builds the dice map frame and its entry, with the same back and hide/show hooks as the
        /// other season tools.
        /// </summary>
        private void EnsureSeasonDiceMap()
        {
            if (_qaSeasonDiceMap != null)
            {
                return;
            }

            // 只在 QA_MonsterTest.IsAllowedEnvironment 允許的環境建立
            if (!QA_MonsterTest.IsAllowedEnvironment())
            {
                return;
            }

            var menuLayout = Utilities.Select(RootTransformCache, transform, "MenuLayout");
            var templateButton = Utilities.Select(RootTransformCache, transform, "Button_Societies");
            var frameObject = new GameObject(
                "SeasonDiceMapFrame",
                typeof(RectTransform),
                typeof(CanvasGroup));
            frameObject.transform.SetParent(transform, false);
            var frameRect = frameObject.transform as RectTransform;
            frameRect.anchorMin = Vector2.zero;
            frameRect.anchorMax = Vector2.one;
            frameRect.offsetMin = Vector2.zero;
            frameRect.offsetMax = Vector2.zero;
            frameObject.transform.SetAsLastSibling();
            _qaSeasonDiceMap = frameObject.AddComponent<QA_SeasonDiceMap>();
            _qaSeasonDiceMap.Initialize(templateButton);
            _qaSeasonDiceMap.actionClose = OpenMenu;
            _qaSeasonDiceMap.actionHideQA = HideCanvas;
            _qaSeasonDiceMap.actionShowQA = ShowCanvas;

            if (menuLayout == null || templateButton == null)
            {
                return;
            }

            CreateMenuEntry(menuLayout.transform, templateButton, "Button_SeasonDiceMap", "主題季-骰子環島", () =>
            {
                qA_Menu.HideCanvas();
                if (_qaSeasonDiceMap != null)
                {
                    _qaSeasonDiceMap.ShowCanvas();
                }
            });
        }

        // ==============================================================
        // 主題季季首頁
        // ==============================================================
        private void EnsureSeasonHome()
        {
            // Adds a menu entry only, with no frame. Nothing is cached, so each call clones
            // another entry; InitializeUIClickEvent calls it once.
            var menuLayout = Utilities.Select(RootTransformCache, transform, "MenuLayout");
            var templateButton = Utilities.Select(RootTransformCache, transform, "Button_Societies");
            if (menuLayout == null || templateButton == null)
            {
                return;
            }
            CreateMenuEntry(menuLayout.transform, templateButton, "Button_SeasonHome", "主題季-季首頁", () =>
            {
                // 可注入且尚未注入時先注入 Demo 假資料；已注入才開啟骰子假伺服器
                if (QA_ThemeSeasonDemoTable.CanInject && !QA_ThemeSeasonDemoTable.IsInjected)
                {
                    QA_ThemeSeasonDemoTable.Inject(QA_ThemeSeasonDemoTable.Day, QA_ThemeSeasonDemoTable.Ended);
                }
                if (QA_ThemeSeasonDemoTable.IsInjected)
                {
                    DiceMapFakeServer.Enabled = true;
                }
                // Both the menu and the panel are hidden before the season home opens. The
                // callback passed to Open restores them when that screen closes.
                qA_Menu.HideCanvas();
                HideCanvas();
                CanvasThemeSeasonHome.Open(() =>
                {
                    ShowCanvas();
                    // OpenMenu runs after ShowCanvas, so the root menu returns in its last
                    // category view with toggle labels refreshed.
                    OpenMenu();
                });
            });
        }

        /// <summary>
        /// 大廳 BGM 假資料切換：點一下換下一種來源，並提示目前狀態。
        /// 只在 QA_MonsterTest.IsAllowedEnvironment 允許的環境建立。
        /// </summary>
        private void EnsureLobbyBgmFake()
        {
            // The environment gate is checked on each call; in other environments no entry is
            // created.
            if (!QA_MonsterTest.IsAllowedEnvironment())
            {
                return;
            }
            var menuLayout = Utilities.Select(RootTransformCache, transform, "MenuLayout");
            var templateButton = Utilities.Select(RootTransformCache, transform, "Button_Societies");
            if (menuLayout == null || templateButton == null)
            {
                return;
            }
            // Declared before assignment so the click lambda can capture the variable. The lambda
            // runs only on a later click, and by then it holds the returned Text, so the label
            // shows the new source name.
            Text label = null;
            label = CreateMenuEntry(menuLayout.transform, templateButton, "Button_LobbyBgmFake", QA_LobbyBgmFake.Label(), () =>
            {
                QA_LobbyBgmFake.Next();
                if (label != null)
                {
                    label.text = QA_LobbyBgmFake.Label();
                }
                // The fade tip shows the full description after switching, while the button keeps
                // only the short label.
                TipEvent.Trigger(TipEventType.Fade, QA_LobbyBgmFake.Describe());
            });
        }

        /// <summary>
        /// Clones a support-center entry the same way CreateMenuEntry does and wires it straight to
        /// OpenSupportCenter.
        /// </summary>
        private void EnsureCustomerService()
        {
            var menuLayout = Utilities.Select(RootTransformCache, transform, "MenuLayout");
            var templateButton = Utilities.Select(RootTransformCache, transform, "Button_Societies");
            if (menuLayout == null || templateButton == null)
            {
                return;
            }
            var buttonObject = Instantiate(templateButton, menuLayout.transform);
            buttonObject.name = "Button_SupportCenter";
            buttonObject.SetActive(true);
            var originalButton = buttonObject.GetComponent<Button>();
            if (originalButton != null)
            {
                Destroy(originalButton);
            }
            var label = buttonObject.GetComponentInChildren<Text>(true);
            if (label != null)
            {
                label.text = "客服中心";
            }
            var clickEvent = buttonObject.GetComponent<ClickEvent>();
            if (clickEvent == null)
            {
                clickEvent = buttonObject.AddComponent<ClickEvent>();
            }
            clickEvent.OnClickCall = OpenSupportCenter;
        }

        /// <summary>
        /// Closes the panel and clones the support center. ShowCanvas is triggered from the clone
        /// callback, so the event comes after the clone step.
        /// </summary>
        private void OpenSupportCenter()
        {
            CloseQA();
            LobbyCreate.Inst.CloneSupportCenter(() =>
            {
                SupportCenterEvent.Trigger(SupportCenterEventType.ShowCanvas);
            });
        }

        /// <summary>
        /// Builds the background test frame and two entries: a toggle that flips
        /// QA_BackgroundTest's static switch, and an editor entry that opens the frame.
        /// </summary>
        private void EnsureBackgroundTest()
        {
            if (_qaBackgroundTest != null)
            {
                return;
            }

            var menuLayout = Utilities.Select(RootTransformCache, transform, "MenuLayout");
            var templateButton = Utilities.Select(RootTransformCache, transform, "Button_Societies");
            var backButton = Utilities.Select(RootTransformCache, transform, "Button_MenuClose");
            var blockObject = Utilities.Select(RootTransformCache, transform, "Block");
            var frameObject = new GameObject(
                "BackgroundTestFrame",
                typeof(RectTransform),
                typeof(CanvasGroup));
            frameObject.transform.SetParent(transform, false);
            var frameRect = frameObject.transform as RectTransform;
            frameRect.anchorMin = Vector2.zero;
            frameRect.anchorMax = Vector2.one;
            frameRect.offsetMin = Vector2.zero;
            frameRect.offsetMax = Vector2.zero;
            frameObject.transform.SetAsLastSibling();
            _qaBackgroundTest = frameObject.AddComponent<QA_BackgroundTest>();
            // Receives the back button and the Block object from the scene; either may be null if
            // Select finds nothing.
            _qaBackgroundTest.Initialize(templateButton, backButton, blockObject);
            _qaBackgroundTest.actionClose = OpenMenu;

            if (menuLayout == null || templateButton == null)
            {
                return;
            }

            // Starts with an empty label; RefreshBackgroundTestToggleText fills it at the end of
            // this method.
            _backgroundTestToggleText = CreateMenuEntry(menuLayout.transform, templateButton, "Button_BackgroundTestToggle", "", () =>
            {
                // Flip, then relabel. With the test off, one click turns it on and the label
                // switches to the on text; the menu stays open.
                QA_BackgroundTest.SetTestOn(!QA_BackgroundTest.IsTestOn());
                RefreshBackgroundTestToggleText();
            });
            CreateMenuEntry(menuLayout.transform, templateButton, "Button_BackgroundTestEdit", "測試角色調整", () =>
            {
                qA_Menu.HideCanvas();
                if (_qaBackgroundTest != null)
                {
                    _qaBackgroundTest.ShowCanvas();
                }
            });
            RefreshBackgroundTestToggleText();
        }

        /// <summary>
        /// Builds the battle scene frame and three entries. The scene entry opens the frame, while
        /// the FPS and battle test tool entries flip static switches in place without leaving the
        /// menu.
        /// </summary>
        private void EnsureBattleTools()
        {
            if (_qaBattleScene != null)
            {
                return;
            }

            var menuLayout = Utilities.Select(RootTransformCache, transform, "MenuLayout");
            var templateButton = Utilities.Select(RootTransformCache, transform, "Button_Societies");
            var backButton = Utilities.Select(RootTransformCache, transform, "Button_MenuClose");
            var frameObject = new GameObject(
                "BattleSceneFrame",
                typeof(RectTransform),
                typeof(CanvasGroup));
            frameObject.transform.SetParent(transform, false);
            var frameRect = frameObject.transform as RectTransform;
            frameRect.anchorMin = Vector2.zero;
            frameRect.anchorMax = Vector2.one;
            frameRect.offsetMin = Vector2.zero;
            frameRect.offsetMax = Vector2.zero;
            frameObject.transform.SetAsLastSibling();
            _qaBattleScene = frameObject.AddComponent<QA_BattleScene>();
            _qaBattleScene.Initialize(templateButton, backButton);
            _qaBattleScene.actionClose = OpenMenu;
            // Lets the frame refresh the menu labels after it changes the selected scene, so the
            // scene entry shows the current choice.
            _qaBattleScene.actionChanged = RefreshBattleToolTexts;

            if (menuLayout == null || templateButton == null)
            {
                return;
            }

            _battleSceneText = CreateMenuEntry(menuLayout.transform, templateButton, "Button_BattleScene", "", () =>
            {
                qA_Menu.HideCanvas();
                if (_qaBattleScene != null)
                {
                    _qaBattleScene.ShowCanvas();
                }
            });
            _fpsToggleText = CreateMenuEntry(menuLayout.transform, templateButton, "Button_FpsToggle", "", () =>
            {
                FpsDisplay.SetEnabled(!FpsDisplay.IsEnabled);
                RefreshBattleToolTexts();
            });
            _battleTestToolText = CreateMenuEntry(menuLayout.transform, templateButton, "Button_BattleTestTool", "", () =>
            {
                QA_BattleTestTool.SetEnabled(!QA_BattleTestTool.IsEnabled);
                RefreshBattleToolTexts();
            });
            // Fills the three empty labels created above from current state.
            RefreshBattleToolTexts();
        }

        /// <summary>
        /// Builds the monster test frame and its entry, only in allowed environments and only once.
        /// </summary>
        private void EnsureMonsterTest()
        {
            if (_qaMonsterTest != null)
            {
                return;
            }

            // 只在 QA_MonsterTest.IsAllowedEnvironment 允許的環境建立
            if (!QA_MonsterTest.IsAllowedEnvironment())
            {
                return;
            }

            var menuLayout = Utilities.Select(RootTransformCache, transform, "MenuLayout");
            var templateButton = Utilities.Select(RootTransformCache, transform, "Button_Societies");
            var backButton = Utilities.Select(RootTransformCache, transform, "Button_MenuClose");
            var frameObject = new GameObject(
                "MonsterTestFrame",
                typeof(RectTransform),
                typeof(CanvasGroup));
            frameObject.transform.SetParent(transform, false);
            var frameRect = frameObject.transform as RectTransform;
            frameRect.anchorMin = Vector2.zero;
            frameRect.anchorMax = Vector2.one;
            frameRect.offsetMin = Vector2.zero;
            frameRect.offsetMax = Vector2.zero;
            frameObject.transform.SetAsLastSibling();
            _qaMonsterTest = frameObject.AddComponent<QA_MonsterTest>();
            _qaMonsterTest.Initialize(templateButton, backButton);
            _qaMonsterTest.actionClose = OpenMenu;
            // The monster test page can either go back to the menu or close the whole panel.
            _qaMonsterTest.actionCloseAll = CloseQA;

            if (menuLayout == null || templateButton == null)
            {
                return;
            }

            CreateMenuEntry(menuLayout.transform, templateButton, "Button_MonsterTest", "怪物測試", () =>
            {
                qA_Menu.HideCanvas();
                if (_qaMonsterTest != null)
                {
                    _qaMonsterTest.ShowCanvas();
                }
            });
        }

        /// <summary>
        /// Builds the crash / exception test buttons only when
        /// FirebaseBootstrap.IsTestEnvironment() is true; see
        /// FirebaseBootstrap.ForceNativeCrash / ThrowTestException.
        /// </summary>
        private void EnsureCrashlyticsTest()
        {
            if (!FirebaseBootstrap.IsTestEnvironment())
            {
                return;
            }

            var menuLayout = Utilities.Select(RootTransformCache, transform, "MenuLayout");
            var templateButton = Utilities.Select(RootTransformCache, transform, "Button_Societies");
            if (menuLayout == null || templateButton == null)
            {
                return;
            }

            // Static handlers are passed as method groups; CreateMenuEntry wraps each one in its
            // own lambda.
            CreateMenuEntry(menuLayout.transform, templateButton, "Button_CrashlyticsCrash", "測試閃退",
                FirebaseBootstrap.ForceNativeCrash);
            CreateMenuEntry(menuLayout.transform, templateButton, "Button_CrashlyticsException", "測試例外",
                FirebaseBootstrap.ThrowTestException);
        }

        /// <summary>
        /// 埋點驗證工具（只在測試環境出現）：
        /// - 送 debug_test 事件。
        /// - 切 Bot：切換本機帳號的 Bot 旗標。
        /// - 切內部帳號：切換本機帳號的內部旗標。
        /// - 假後端屬性：設定 / 清除假的後端帳號屬性。
        /// </summary>
        private void EnsureAnalyticsTest()
        {
            if (!FirebaseBootstrap.IsTestEnvironment())
            {
                return;
            }

            var menuLayout = Utilities.Select(RootTransformCache, transform, "MenuLayout");
            var templateButton = Utilities.Select(RootTransformCache, transform, "Button_Societies");
            if (menuLayout == null || templateButton == null)
            {
                return;
            }

            // Each of these handlers returns silently when no AnalyticsService is registered, so
            // the entries do nothing until it is.
            CreateMenuEntry(menuLayout.transform, templateButton, "Button_AnalyticsDebugTest", "埋點：送 debug_test",
                SendAnalyticsDebugTest);
            CreateMenuEntry(menuLayout.transform, templateButton, "Button_AnalyticsBotFlag", "埋點：切 Bot",
                () => ToggleAnalyticsFlag(true));
            CreateMenuEntry(menuLayout.transform, templateButton, "Button_AnalyticsInternalFlag", "埋點：切內部帳號",
                () => ToggleAnalyticsFlag(false));
            CreateMenuEntry(menuLayout.transform, templateButton, "Button_AnalyticsFakeProps", "埋點：假後端屬性",
                ToggleAnalyticsFakeBackendProps);
        }

        /// <summary>
        /// Fixed test batch value sent when the fake backend props are turned on.
        /// </summary>
        private const string AnalyticsFakeTestBatch = "ccb";
        /// <summary>
        /// Static, so the on/off state is shared by every CanvasQA and survives a new instance. It
        /// tracks only what this menu last applied.
        /// </summary>
        private static bool _analyticsFakePropsOn;

        /// <summary>
        /// 模擬後端同步回來的帳號屬性：設定或清除
        /// is_internal、test_batch、first_app_version。
        /// </summary>
        private void ToggleAnalyticsFakeBackendProps()
        {
            // Returns before flipping the flag when the service is missing, so the flag keeps
            // matching what was last applied.
            if (!GeneralServiceLocator.Inst.TryGetService(out AnalyticsService analytics))
            {
                return;
            }
            _analyticsFakePropsOn = !_analyticsFakePropsOn;
            if (_analyticsFakePropsOn)
            {
                // Turning on passes internal = true, the fixed batch and the current client
                // version as the first app version.
                analytics.SetBackendAccountProps(true, AnalyticsFakeTestBatch, StaticData.Inst.Version);
            }
            else
            {
                // Turning off keeps the current Bot flag, clears the internal flag, and sets each
                // of the three user properties to null.
                analytics.SetAccountFlags(analytics.IsBotAccount(), false);
                analytics.SetUserProperty("is_internal", null);
                analytics.SetUserProperty("test_batch", null);
                analytics.SetUserProperty("first_app_version", null);
            }
            ShowAnalyticsState(analytics, _analyticsFakePropsOn ? "已設假後端屬性" : "已清除假後端屬性");
        }

        private void SendAnalyticsDebugTest()
        {
            // Logs one debug_test event tagged with source qa_menu, then shows the service state.
            if (!GeneralServiceLocator.Inst.TryGetService(out AnalyticsService analytics))
            {
                return;
            }
            analytics.Log("debug_test", ("source", "qa_menu"));
            ShowAnalyticsState(analytics, "已送 debug_test");
        }

        private void ToggleAnalyticsFlag(bool isBotFlag)
        {
            if (!GeneralServiceLocator.Inst.TryGetService(out AnalyticsService analytics))
            {
                return;
            }
            // Both flags are read and written back together, so only the chosen one changes.
            // Example: Bot false, internal true and isBotFlag true lead to SetAccountFlags(true,
            // true).
            var isBot = analytics.IsBotAccount();
            var isInternal = analytics.IsInternalAccount;
            if (isBotFlag)
            {
                isBot = !isBot;
            }
            else
            {
                isInternal = !isInternal;
            }
            analytics.SetAccountFlags(isBot, isInternal);
            ShowAnalyticsState(analytics, "旗標已切換");
        }

        /// <summary>
        /// Builds one line with the action text plus flags, readiness, queued event count, session
        /// sequence, user, login method and server environment. It logs the line with the class
        /// name as a prefix and also shows it as a fade tip.
        /// </summary>
        private static void ShowAnalyticsState(AnalyticsService analytics, string action)
        {
            var msg = $"{action}｜Bot={analytics.IsBotAccount()} 內部={analytics.IsInternalAccount} 就緒={analytics.IsReady} 佇列={analytics.PendingEventCount} session_seq={analytics.SessionSeq}" +
                      $" user_id={analytics.CurrentUserId} login_method={analytics.CurrentLoginMethod}" +
                      $" server_env={AnalyticsService.GetServerEnv(StaticData.Inst.Environment, StaticData.Inst.IsDemoBuild)}";
            Debug.Log($"[{nameof(CanvasQA)}] {msg}");
            TipEvent.Trigger(TipEventType.Fade, msg);
        }

        /// <summary>
        /// Each label is null-checked because its entry exists only if EnsureBattleTools could
        /// clone it.
        /// </summary>
        private void RefreshBattleToolTexts()
        {
            if (_battleSceneText != null)
            {
                _battleSceneText.text = "戰鬥場景：" + QA_BattleScene.CurrentLabel();
            }
            if (_fpsToggleText != null)
            {
                // Reads static state each time, so the label matches the switch even when
                // something else changed it.
                _fpsToggleText.text = FpsDisplay.IsEnabled ? "FPS：開" : "FPS：關";
            }
            if (_battleTestToolText != null)
            {
                _battleTestToolText.text = QA_BattleTestTool.IsEnabled
                    ? "戰鬥測試工具：開"
                    : "戰鬥測試工具：關";
            }
        }

        /// <summary>
        /// Adds a logout entry; there is no cached field, so each call adds one.
        /// </summary>
        private void EnsureLogout()
        {
            var menuLayout = Utilities.Select(RootTransformCache, transform, "MenuLayout");
            var templateButton = Utilities.Select(RootTransformCache, transform, "Button_Societies");
            if (menuLayout == null || templateButton == null)
            {
                return;
            }
            CreateMenuEntry(menuLayout.transform, templateButton, "Button_QALogout", "登出", () =>
            {
                // The panel is hidden before the logout event is triggered.
                CloseQA();
                BaseServiceEvent.Trigger(BaseServiceEventType.TriggerLogOut);
            });
        }

        // ==============================================================
        // QA 選單分類
        // 母頁只顯示分類按鈕；點 分類 → 只看該類按鈕，點 返回分類 回母頁。
        // 條目依 MenuCategories 歸類，這裡只重組顯示。
        // ==============================================================
        private void BuildMenuCategories()
        {
            // _menuBackButton doubles as the built flag, so a second call leaves the existing
            // categories alone.
            if (_menuBackButton != null)
            {
                return;
            }
            var menuLayout = Utilities.Select(RootTransformCache, transform, "MenuLayout");
            var templateButton = Utilities.Select(RootTransformCache, transform, "Button_Societies");
            if (menuLayout == null || templateButton == null)
            {
                return;
            }
            var target = menuLayout.transform;
            var menuEntries = new List<GameObject>();
            // Only children active at this moment are collected; inactive ones are left out of
            // every category and never toggled. The back and category buttons are created after
            // this scan, so they are not sorted into categories themselves.
            foreach (Transform child in target)
            {
                if (child.gameObject.activeSelf)
                {
                    menuEntries.Add(child.gameObject);
                }
            }
            // 依表把條目歸到各分類；表上撈不到的歸「其他」
            var assigned = new HashSet<GameObject>();
            var orderedTitles = new List<string>();
            foreach (var category in MenuCategories)
            {
                var categoryEntries = new List<GameObject>();
                foreach (var entryName in category.Entries)
                {
                    // Find returns the first collected child with that name. assigned.Add returns
                    // false for an entry already placed, so a duplicate listing is skipped.
                    var entry = menuEntries.Find(x => x.name == entryName);
                    if (entry == null || !assigned.Add(entry))
                    {
                        continue;
                    }
                    categoryEntries.Add(entry);
                }
                // Categories with no matching entry get no button. Outside allowed environments,
                // for example, the dice map, BGM and monster test entries are not created, and
                // their rows just count fewer entries.
                if (categoryEntries.Count == 0)
                {
                    continue;
                }
                // Written by key, so _menuCategoryEntries holds one list per title.
                _menuCategoryEntries[category.Title] = categoryEntries;
                orderedTitles.Add(category.Title);
            }
            // Leftovers, such as an entry cloned with a name missing from the table, land in the
            // 其他 category.
            var otherEntries = menuEntries.FindAll(x => !assigned.Contains(x));
            if (otherEntries.Count > 0)
            {
                _menuCategoryEntries[MenuCategoryOthers] = otherEntries;
                orderedTitles.Add(MenuCategoryOthers);
            }

            // CreateMenuEntry returns the label, not the object, so the new button is taken as the
            // last child: Instantiate under a parent appends the clone at the end.
            CreateMenuEntry(target, templateButton, "Button_MenuBack", "返回分類", () =>
            {
                ShowMenuCategory(null);
            });
            _menuBackButton = target.GetChild(target.childCount - 1).gameObject;
            // Moved to index 0 so the back button sits at the top of the layout.
            _menuBackButton.transform.SetSiblingIndex(0);
            // Category buttons take indices 1..n in table order, with 其他 last. Example: three
            // categories give the back button index 0 and the categories indices 1, 2 and 3.
            for (int i = 0; i < orderedTitles.Count; i++)
            {
                var title = orderedTitles[i];
                // The label carries the entry count, for example 社團（4） when all four societies
                // entries were found.
                CreateMenuEntry(target, templateButton, $"Button_Category_{title}",
                    $"{title}（{_menuCategoryEntries[title].Count}）", () =>
                    {
                        // title is declared inside the loop, so each lambda captures its own
                        // category.
                        ShowMenuCategory(title);
                    });
                var categoryObject = target.GetChild(target.childCount - 1).gameObject;
                categoryObject.transform.SetSiblingIndex(i + 1);
                _menuCategoryButtons.Add(categoryObject);
            }
            // Starts at the root view, which also hides every categorized entry.
            ShowMenuCategory(null);
        }

        /// <summary>
        /// null means the root view: category buttons on, back button off, and every categorized
        /// entry off, since no key equals null. A title shows only that category's entries plus the
        /// back button. An unknown title hides all entries and category buttons, leaving just the
        /// back button.
        /// </summary>
        private void ShowMenuCategory(string title)
        {
            if (_menuBackButton == null)
            {
                return;
            }
            var atRoot = title == null;
            foreach (var categoryButton in _menuCategoryButtons)
            {
                if (categoryButton != null)
                {
                    categoryButton.SetActive(atRoot);
                }
            }
            _menuBackButton.SetActive(!atRoot);
            foreach (var category in _menuCategoryEntries)
            {
                bool selected = category.Key == title;
                foreach (var entry in category.Value)
                {
                    if (entry != null)
                    {
                        entry.SetActive(selected);
                    }
                }
            }
            // The true argument also finds an inactive ScrollRect. Setting 1 scrolls to the top,
            // so each view starts from its first item.
            var scrollRect = _menuBackButton.GetComponentInParent<ScrollRect>(true);
            if (scrollRect != null)
            {
                scrollRect.verticalNormalizedPosition = 1f;
            }
        }

        /// <summary>
        /// 從模板克隆一顆 QA 選單按鈕（移除 Button、掛上 ClickEvent）。
        /// 回傳內標籤 Text，動態按鈕之後可改字用。
        /// </summary>
        private Text CreateMenuEntry(Transform parent, GameObject template, string name, string label, System.Action onClick)
        {
            // Instantiate copies the template with all its components and children and parents the
            // copy under parent.
            var buttonObject = Instantiate(template, parent);
            buttonObject.name = name;
            // Activated so the clone shows even if the template is inactive.
            buttonObject.SetActive(true);
            var originalButton = buttonObject.GetComponent<Button>();
            if (originalButton != null)
            {
                Destroy(originalButton);
            }
            // Searches inactive children too and relabels only the first Text found. It returns
            // null when there is none, which is why callers null-check the returned label.
            var text = buttonObject.GetComponentInChildren<Text>(true);
            if (text != null)
            {
                text.text = label;
            }
            // A ClickEvent copied from the template is reused instead of adding a second one, and
            // its handler is replaced.
            var clickEvent = buttonObject.GetComponent<ClickEvent>();
            if (clickEvent == null)
            {
                clickEvent = buttonObject.AddComponent<ClickEvent>();
            }
            // Wrapped so that a null onClick makes the click do nothing.
            clickEvent.OnClickCall = () =>
            {
                onClick?.Invoke();
            };
            return text;
        }

        /// <summary>
        /// Does nothing until EnsureBackgroundTest has created the toggle label.
        /// </summary>
        private void RefreshBackgroundTestToggleText()
        {
            if (_backgroundTestToggleText == null)
            {
                return;
            }
            _backgroundTestToggleText.text = QA_BackgroundTest.IsTestOn() ? "測試角色：開" : "測試角色：關";
        }

        /// <summary>
        /// Adds the week prize preview entry. The preview is built on each click from the data
        /// cached at that time.
        /// </summary>
        private void EnsureSocietiesWeekPrize()
        {
            var menuLayout = Utilities.Select(RootTransformCache, transform, "MenuLayout");
            var templateButton = Utilities.Select(RootTransformCache, transform, "Button_Societies");
            if (menuLayout == null || templateButton == null)
            {
                return;
            }

            CreateMenuEntry(menuLayout.transform, templateButton, "Button_SocietiesWeekPrize", "週結算獎勵", ShowSocietiesWeekPrize);
        }

        /// <summary>
        /// Caps used by ShowSocietiesWeekPrize: at most 10 SSR awards, and at most 3 each for SR
        /// and for the other rarities.
        /// </summary>
        private const int WeekPrizeTestSsrMax = 10;
        private const int WeekPrizeTestOtherMax = 3;

        /// <summary>
        /// 週結算獎勵預覽：從已擁有角色的技能中，SSR 當大獎（最多 10 個），
        /// SR 與其他稀有度各取 3 個加上固定道具當一般獎勵。
        /// </summary>
        private void ShowSocietiesWeekPrize()
        {
            // Closes the panel before building the test data and opening the prize screen.
            CloseQA();

            var milestoneAwards = new List<SocietiesAwardInfo>();
            var planAwards = new List<SocietiesAwardInfo>();
            // The counters start at 3 and are post-decremented, so the test passes at 3, 2 and 1
            // and fails from then on while the counter keeps going down. At most 3 awards are
            // added per group.
            int srRemaining = WeekPrizeTestOtherMax;
            int otherRemaining = WeekPrizeTestOtherMax;
            var characters = Singleton<CacheData>.Inst.CharacterListInfo?.Characters;
            // Both loops stop as soon as 10 SSR awards are collected, even if SR or other slots
            // remain. A missing character list skips the loops and leaves only the fixed items.
            for (int i = 0; characters != null && i < characters.Count && milestoneAwards.Count < WeekPrizeTestSsrMax; i++)
            {
                var characterId = characters[i].CharacterID;
                var skills = Singleton<SkillTable>.Inst.FindDataByCharacter(characterId);
                for (int j = 0; j < skills.Count && milestoneAwards.Count < WeekPrizeTestSsrMax; j++)
                {
                    // TargetID joins the skill and character ids, for example skill 101 of
                    // character 7 gives 101-7; each award is one unit.
                    var award = new SocietiesAwardInfo
                    {
                        PrizeType = nameof(SocietiesWeekRewardPoolType.SkillCurrency),
                        TargetID = $"{skills[j].SKILL_ID}-{characterId}",
                        Amount = 1
                    };
                    // Example: skills SSR, SR, R, SR, SR, SR give 1 milestone award and 4 plan
                    // awards, three SR plus the R. The fourth SR is dropped because srRemaining
                    // has reached 0.
                    switch (skills[j].RARITY)
                    {
                        case "SSR":
                            milestoneAwards.Add(award);
                            break;
                        case "SR":
                            if (srRemaining-- > 0)
                            {
                                planAwards.Add(award);
                            }
                            break;
                        default:
                            if (otherRemaining-- > 0)
                            {
                                planAwards.Add(award);
                            }
                            break;
                    }
                }
            }
            // An empty milestone list is still passed on; only a warning is logged.
            if (milestoneAwards.Count == 0)
            {
                Debug.LogWarning("[QA] 已擁有角色查無 SSR 技能，週結算獎勵只顯示其他道具");
            }
            // These two fixed items are always appended, so the plan section is never empty.
            planAwards.Add(new SocietiesAwardInfo { PrizeType = nameof(SocietiesWeekRewardPoolType.SkillCrystal), TargetID = "3", Amount = 5 });
            planAwards.Add(new SocietiesAwardInfo { PrizeType = nameof(SocietiesWeekRewardPoolType.ClubSkillExchangeVoucher), TargetID = "3", Amount = 1 });

            // 兩個區段都涵蓋最近 7 天
            {
                long nowMs = System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                // 7 × 24 × 3600 × 1000 = 604,800,000 ms; the L suffix keeps the product in long
                // arithmetic.
                long weekMs = 7L * 24 * 3600 * 1000;
                var sections = new List<SocietiesWeekPrizeSection>
                {
                    new SocietiesWeekPrizeSection { Kind = SocietiesWeekPrizeKind.Milestone, StartMs = nowMs - weekMs, EndMs = nowMs, Awards = milestoneAwards },
                    new SocietiesWeekPrizeSection { Kind = SocietiesWeekPrizeKind.Plan, StartMs = nowMs - weekMs, EndMs = nowMs, Awards = planAwards },
                };
                // Both sections share the same window, from now minus 604,800,000 ms up to now.
                CanvasSocietiesWeekPrize.Open(sections);
            }
        }

        /// <summary>
        /// 跑馬燈維護公告測試：每按一次輪流送
        /// 長文字 → 短文字 → 取消（同一個 MarqueeID）。
        /// 走正式的廣播處理路徑。
        /// </summary>
        private void EnsureMaintainMarquee()
        {
            // Adds the entry with an empty label, then fills the label from the current step.
            var menuLayout = Utilities.Select(RootTransformCache, transform, "MenuLayout");
            var templateButton = Utilities.Select(RootTransformCache, transform, "Button_Societies");
            if (menuLayout == null || templateButton == null)
            {
                return;
            }
            _maintainMarqueeText = CreateMenuEntry(menuLayout.transform, templateButton, "Button_MaintainMarquee", "", SendTestMaintainMarquee);
            RefreshMaintainMarqueeText();
        }

        /// <summary>固定的測試用 MarqueeID。</summary>
        private const int MaintainMarqueeTestId = -3042;

        /// <summary>
        /// Each click hides the panel, builds one maintain broadcast for the current step, hands it
        /// to the handler as JSON, and advances the step.
        /// </summary>
        private void SendTestMaintainMarquee()
        {
            CloseQA();
            // The millisecond offsets below are added to this value, so the window is placed
            // relative to the schedule's server time.
            long now = ServerSchedule.Inst.ServerNow;
            // Step 0 sends the long texts. Steps 1 and 2 send the short texts, and step 2 also
            // sets IsCancel.
            bool longText = _maintainMarqueeStep == 0;
            var info = new BaseService.MarqueeMaintainBroadcastInfo
            {
                MarqueeID = MaintainMarqueeTestId,
                Messages = new List<BaseService.MaintainMessageLanguageInfo>
                {
                    new BaseService.MaintainMessageLanguageInfo { LanguageType = "zh-TW", Title = "系統維護", Content = longText ? MaintainMarqueeLongTW : MaintainMarqueeShortTW },
                    new BaseService.MaintainMessageLanguageInfo { LanguageType = "en-US", Title = "Maintenance", Content = longText ? MaintainMarqueeLongEN : MaintainMarqueeShortEN },
                },
                StartTime = now + MaintainMarqueeTestStartMs,
                EndTime = now + MaintainMarqueeTestStartMs + MaintainMarqueeTestDurationMs,
                ServerTime = now,
                IsCancel = _maintainMarqueeStep == 2,
            };
            // JObject.FromObject serializes the info with Json.NET defaults before Process
            // consumes it.
            new BaseService.MarqueeMaintainBroadcastComment().Process(JObject.FromObject(info));
            // Advanced after sending, so the label names the next click. From 0, a click sends the
            // long text and the label switches to the short-text wording; from 2, the cancel is
            // sent and the cycle restarts at 0.
            _maintainMarqueeStep = (_maintainMarqueeStep + 1) % 3;
            RefreshMaintainMarqueeText();
        }

        /// <summary>
        /// Does nothing until the entry exists; the default branch covers step 2.
        /// </summary>
        private void RefreshMaintainMarqueeText()
        {
            if (_maintainMarqueeText == null)
            {
                return;
            }
            switch (_maintainMarqueeStep)
            {
                case 0:
                    _maintainMarqueeText.text = "跑馬燈：長文字";
                    break;
                case 1:
                    _maintainMarqueeText.text = "跑馬燈：短文字";
                    break;
                default:
                    _maintainMarqueeText.text = "跑馬燈：取消";
                    break;
            }
        }

        // 測試公告於一天後開始，維持兩小時
        private const long MaintainMarqueeTestStartMs = 24L * 3600 * 1000;
        private const long MaintainMarqueeTestDurationMs = 2L * 3600 * 1000;
        /// <summary>
        /// Each step sends a zh-TW and an en-US pair; the long versions contain a line break.
        /// </summary>
        private const string MaintainMarqueeLongTW = "親愛的玩家您好，為了提供更好的遊戲品質，伺服器將進行例行維護，\n維護期間將無法登入遊戲，請提前結束對戰並保存進度，造成不便敬請見諒。";
        private const string MaintainMarqueeLongEN = "Dear players, the server will undergo scheduled maintenance.\nYou will not be able to log in during maintenance. Please finish your matches in advance.";
        private const string MaintainMarqueeShortTW = "伺服器維護預告";
        private const string MaintainMarqueeShortEN = "Maintenance notice";

        /// <summary>
        /// Closes the panel, then opens the skill page of the first owned character in the cached
        /// list.
        /// </summary>
        private void ShowStudentSkill()
        {
            CloseQA();
            // 直接開第一個已擁有角色的技能頁
            var characterId = 0;
            var characters = Singleton<CacheData>.Inst.CharacterListInfo?.Characters;
            if (characters != null && characters.Count > 0)
            {
                characterId = characters[0].CharacterID;
            }
            // 0 here means no character was found. The page is not opened and a warning is logged
            // instead.
            if (characterId == 0)
            {
                Debug.LogWarning("[QA] CacheData 沒有已擁有角色資料，無法開啟學員技能頁");
                return;
            }

            LobbyCreate.Inst.CloneStudentSkill(() =>
            {
                // characterId is captured by the callback, so the value chosen above reaches the
                // event after cloning finishes.
                StudentSkillEvent.Trigger(StudentSkillEventType.Open, characterId, 0, 0, 0, false);
            });
        }

        /// <summary>
        /// Clones the SP1 screen, then its exchange screen, and only then requests the exchange
        /// list for the first cached activity named SP1. If no such activity is cached, nothing is
        /// requested.
        /// </summary>
        private void ShowSP1()
        {
            CloseQA();
            LobbyCreate.Inst.CloneSP1(() =>
            {
                LobbyCreate.Inst.CloneSP1Exchange(() =>
                {
                    foreach (var activity in Singleton<CacheData>.Inst.ActivityListInfo.List)
                    {
                        if (activity.Name == "SP1")
                        {
                            Singleton<ClientSend>.Inst.ActivityExchangelist(activity.ActivityID, activity.Name);
                            // Leaves the callback after the first match, so only one request is
                            // sent.
                            return;
                        }
                    }
                });
            });
        }
    }
}
