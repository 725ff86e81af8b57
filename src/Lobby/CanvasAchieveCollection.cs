using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Utility;
using Utility.Event;
using Utility.Extensions;
using Utility.Singleton;
using Utility.UI;

namespace Lobby
{
    /// <summary>
    /// 成就收藏：外觀清單（SkinAchieveLoopScrollInitialize，每列 2 項）與貼圖清單（TextureAchieveLoopScrollInitialize，每列 3 項）。
    /// LobbyEvent ShowAchieveSkin / ShowAchieveTexture 打開並向伺服器要清單（achieve|list）。
    /// </summary>
    public class CanvasAchieveCollection : BaseUIController, IEventListener<LobbyEvent>
    {
        public const string KindSkin = "Skin";
        public const string KindTexture = "Texture";

        private SkinAchieveLoopScrollInitialize _skinList;
        private TextureAchieveLoopScrollInitialize _textureList;
        private Text _title;
        private string _kind;

        protected override void InitializeUI()
        {
            _skinList = GetCachedGameObject("SkinList").GetComponent<SkinAchieveLoopScrollInitialize>();
            _textureList = GetCachedGameObject("TextureList").GetComponent<TextureAchieveLoopScrollInitialize>();
            _title = GetCachedGameObject("txt_Title").GetComponent<Text>();
            _skinList.Initialize();
            _textureList.Initialize();
        }

        protected override void InitializeUIClickEvent()
        {
            var close = GetCachedGameObject("btn_CloseView").GetOrAddComponent<ClickEventWithSound>();
            close.SoundType = SoundType.Cancel;
            close.OnClickCall = HideCanvas;
        }

        protected override void RegisterEvent()
        {
            EventMGR.Subscribe<LobbyEvent>(this);
        }

        protected override void UnregisterEvent()
        {
            EventMGR.UnSubscribe<LobbyEvent>(this);
        }

        protected override void InitializeData()
        {
            HideCanvas();
        }

        public void OnEventTrigger(LobbyEvent e)
        {
            switch (e.Type)
            {
                case LobbyEventType.ShowAchieveSkin:
                    Open(KindSkin);
                    break;
                case LobbyEventType.ShowAchieveTexture:
                    Open(KindTexture);
                    break;
                case LobbyEventType.In:
                case LobbyEventType.HideAllCanvas:
                    HideCanvas();
                    break;
            }
        }

        private void Open(string kind)
        {
            _kind = kind;
            _skinList.gameObject.SetActive(kind == KindSkin);
            _textureList.gameObject.SetActive(kind == KindTexture);
            _title.text = kind == KindSkin
                ? FallbackText.Get("", "外觀收藏", "外观收藏", "Outfits")
                : FallbackText.Get("", "貼圖收藏", "贴图收藏", "Textures");
            // 回覆前先清空，避免顯示上一次的清單
            Fill(null);
            ShowCanvas();
            ClientSend.Inst.AchieveList(kind);
        }

        private void Fill(List<AchieveItemInfo> items)
        {
            if (_kind == KindSkin)
            {
                _skinList.SetListBank(items);
            }
            else
            {
                _textureList.SetListBank(items);
            }
        }

        /// <summary>achieve|list 回覆：只收目前打開的那一種；失敗提示原因</summary>
        public static void OnListReply(JObject data)
        {
            if (!MonoSingleton<LobbyServiceLocator>.Inst.TryGetService(out CanvasAchieveCollection canvas) || !canvas.IsShow
                || (string)data["Kind"] != canvas._kind)
            {
                return;
            }
            if (((int?)data["e"] ?? 0) != 0)
            {
                TipEvent.Trigger(TipEventType.Fade, (string)data["ErrString"]);
                return;
            }
            canvas.Fill(data["Items"]?.ToObject<List<AchieveItemInfo>>());
        }
    }
}
