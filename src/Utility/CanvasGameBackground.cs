/*
 * Shows the battle background. LoadBG looks up the scene's BACKGROUND_ID, hands it to
 * TextureCacheData with a callback that assigns the sprite, and shows the canvas. QuitRoom hides
 * it again. Other event types are ignored, and the canvas starts hidden.
 */
using QUAMEDOR;
using UnityEngine.UI;
using Utility.Event;
using Utility.Other;

namespace Utility
{
    /// <summary>
    /// 對戰背景：LoadBG 時顯示該場景（SceneTable 的 BACKGROUND_ID）的背景，離開房間時收起。
    /// 大廳背景是 CanvasBackground。
    /// </summary>
    public class CanvasGameBackground : BaseUIController, IEventListener<GameBackgroundEvent>, IEventListener<GameEvent>
    {
        private Image _imgBackground;

        public void OnEventTrigger(GameBackgroundEvent events)
        {
            if (events.Type != GameBackgroundEventType.LoadBG) return;
            // The canvas is shown at once, and the sprite changes whenever LoadData invokes the
            // callback. If the scene row is missing, a null id is passed on.
            TextureCacheData.Inst.LoadData(SceneTable.Inst.FindDataByID(events.SceneID)?.BACKGROUND_ID, sprite => _imgBackground.sprite = sprite);
            ShowCanvas();
        }

        public void OnEventTrigger(GameEvent events)
        {
            if (events.Type == GameEventType.QuitRoom) HideCanvas();
        }

        protected override void InitializeUI()
        {
            base.InitializeUI();
            _imgBackground = Utilities.Select(RootTransformCache, transform, "img_Background").GetComponent<Image>();
        }

        protected override void RegisterEvent()
        {
            base.RegisterEvent();
            EventMGR.Subscribe<GameBackgroundEvent>(this);
            EventMGR.Subscribe<GameEvent>(this);
        }

        protected override void UnregisterEvent()
        {
            base.UnregisterEvent();
            EventMGR.UnSubscribe<GameBackgroundEvent>(this);
            EventMGR.UnSubscribe<GameEvent>(this);
        }

        protected override void InitializeData()
        {
            base.InitializeData();
            HideCanvas();
        }
    }
}
