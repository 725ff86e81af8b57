/*
 * Shows a one-field rename dialog. Open checks the change limit, loads the prefab through
 * LobbyCreate, initializes it once, then fills its texts and prefills the input with the current
 * nickname. Confirm runs three local checks in order (blank, NameValidator, same as current), and
 * only then hands the name to NickNameChangeLimit.ConfirmAndSend with Close as its callback.
 * Close, which the cancel and background clicks also call, moves CacheData's position back to
 * UserProfile before hiding. Because HideCanvas clears the input, typed text never carries over to
 * the next opening.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Utility;
using Utility.Event;
using Utility.Localization;
using Utility.Other;
using Utility.Singleton;
using Utility.UI;
using ClickEvent = Utility.UI.ClickEvent;

namespace Lobby
{
    /// <summary>
    /// 教育版 - 學員改名面板
    /// </summary>
    public class CanvasAcademyRename : BaseUIController, IEventListener<LobbyEvent>
    {
        /// <summary>AA prefab 位址。</summary>
        public const string ADDRESS = "Cav_AcademyRename.prefab";

        private const string TITLE_KEY = "449";      // 修改名稱
        private const string CANCEL_KEY = "14";      // 取消
        private const string CONFIRM_KEY = "71";     // 確認
        private const string NICKNAME_SAME_KEY = "453";   // 和目前名稱相同
        private const string NICKNAME_EMPTY_KEY = "450";  // 名稱不能為空

        private InputField _input;
        private bool _isInitialized;

        /// <summary>
        /// 開啟改名面板：載入 prefab，第一次載入時先初始化，再顯示。
        /// </summary>
        public static void Open()
        {
            // Returns before any prefab load when the change limit forbids a rename, so nothing is
            // shown.
            if (!NickNameChangeLimit.CanChange)
            {
                return;
            }

            LobbyCreate.Inst.CloneThemeMiniGame(ADDRESS, instance =>
            {
                // The callback may receive null or an object without this component. Both cases
                // are logged and abandoned instead of throwing.
                var canvas = instance != null ? instance.GetComponent<CanvasAcademyRename>() : null;
                if (canvas == null)
                {
                    Debug.LogError("[AcademyRename] Cav_AcademyRename.prefab 載入失敗或根節點沒有 CanvasAcademyRename");
                    return;
                }

                // The loaded instance can be reused, so Initialize runs only until InitializeData
                // sets _isInitialized. Later openings go straight to Show.
                if (!canvas._isInitialized)
                {
                    canvas.Initialize();
                }

                canvas.Show();
            });
        }

        /// <summary>
        /// 收到大廳 In 事件時，面板開著就關掉。
        /// </summary>
        public void OnEventTrigger(LobbyEvent events)
        {
            if (events.Type == LobbyEventType.In && IsShow)
            {
                HideCanvas();
            }
        }

        /// <summary>
        /// 隱藏面板並清空輸入框。
        /// </summary>
        public override void HideCanvas()
        {
            base.HideCanvas();

            // The guard keeps HideCanvas from failing if it runs before InitializeUI has assigned
            // _input.
            if (_input != null)
            {
                _input.text = string.Empty;
            }
        }

        protected override void InitializeUI()
        {
            base.InitializeUI();

            _input = Select("input_NickName").GetComponent<InputField>();
        }

        protected override void InitializeUIClickEvent()
        {
            base.InitializeUIClickEvent();

            var cancel = Select("btn_Cancel").GetComponent<ClickEvent>();
            // Only the sound-capable subclass gets the cancel sound. A plain ClickEvent still gets
            // the Close handler.
            if (cancel is ClickEventWithSound soundClick)
            {
                soundClick.SoundType = SoundType.Cancel;
            }
            cancel.OnClickCall = Close;
            Select("btn_Confirm").GetComponent<ClickEvent>().OnClickCall = OnConfirm;

            // 點背景關閉
            Select("img_Dim").GetComponent<ClickEvent>().OnClickCall = Close;
        }

        protected override void RegisterEvent()
        {
            base.RegisterEvent();

            EventMGR.Subscribe(this);
        }

        protected override void UnregisterEvent()
        {
            base.UnregisterEvent();

            EventMGR.UnSubscribe(this);
        }

        protected override void InitializeData()
        {
            base.InitializeData();

            // Marks setup as done so Open skips Initialize next time, then hides the fresh panel
            // so it stays invisible until Show.
            _isInitialized = true;

            HideCanvas();
        }

        private void Show()
        {
            ShowCanvas();
            Select("txt_Title").GetComponent<Text>().text = LocalizationMGR.Inst.GetLocalizedString(TITLE_KEY);
            Select("txt_Caption").GetComponent<Text>().text = AcademyText.NickCaption;
            Select("txt_CostHint").GetComponent<Text>().text = NickNameChangeLimit.CostHint;
            Select("btn_Cancel").GetComponentInChildren<Text>().text = LocalizationMGR.Inst.GetLocalizedString(CANCEL_KEY);
            Select("btn_Confirm").GetComponentInChildren<Text>().text = LocalizationMGR.Inst.GetLocalizedString(CONFIRM_KEY);

            CloseHintFlash.AttachIn(Select("ScaledContentWrapper").transform);

            CacheData.Inst.SetNowPosition(NowPosition.UserProfileEditorName);

            // The field is prefilled with the current nickname and focused. OnConfirm rejects an
            // unchanged name, so the user must edit it before confirming.
            _input.text = CacheData.Inst.SelfInfo.NickName;
            _input.Select();
            _input.ActivateInputField();
        }

        private void OnConfirm()
        {
            if (!IsShow)
            {
                return;
            }

            string newName = _input.text;

            // A blank or whitespace-only name such as "   " shows the empty-name box. The box's
            // task is fire-and-forget.
            if (string.IsNullOrWhiteSpace(newName))
            {
                BaseServiceLocator.Inst.GetService<CanvasMessageBox>()
                        .ShowOKWindowResult(string.Empty, LocalizationMGR.Inst.GetLocalizedString(NICKNAME_EMPTY_KEY), false)
                        .Forget();
                return;
            }

            // NameValidator handles its own failure feedback, so this only stops without showing a
            // second message.
            if (!NameValidator.Inst.CheckName(newName))
            {
                return;
            }

            // Plain string equality is ordinal, so "Tom" and "tom" count as different and go on to
            // be sent.
            if (newName == CacheData.Inst.SelfInfo.NickName)
            {
                BaseServiceLocator.Inst.GetService<CanvasMessageBox>()
                        .ShowOKWindowResult(string.Empty, LocalizationMGR.Inst.GetLocalizedString(NICKNAME_SAME_KEY), false)
                        .Forget();
                return;
            }

            // Close is the completion callback, so the panel stays open until NickNameChangeLimit
            // invokes it.
            NickNameChangeLimit.ConfirmAndSend(newName, Close);
        }

        private void Close()
        {
            // The IsShow guard makes repeated Close calls harmless, such as a click after the send
            // callback has already hidden the panel.
            if (!IsShow)
            {
                return;
            }

            // Restores the profile position that Show replaced with UserProfileEditorName.
            CacheData.Inst.SetNowPosition(NowPosition.UserProfile);
            HideCanvas();
        }

        private GameObject Select(string name)
        {
            return Utilities.Select(RootTransformCache, transform, name);
        }
    }
}
