/*
 * Base for simple titled screens. Setup finds txt_Title and Button_Close through the cached Select
 * lookup, wires the close button to Close and hides the canvas; Show sets the title and then shows
 * the canvas. The generic subclass also subscribes to an event type when events are registered and
 * unsubscribes when they are unregistered, and each subclass decides in OnEventTrigger when to
 * call Show.
 */
using UnityEngine;
using UnityEngine.UI;
using Utility.Event;
using Utility.Extensions;
using Utility.Other;
using Utility.UI;

namespace Utility
{
    /// <summary>
    /// 簡易畫面：標題 txt_Title、關閉鍵 Button_Close；建立時隱藏，Show 時填標題後顯示。
    /// </summary>
    public abstract class PlainCanvas : BaseUIController
    {
        private Text _txtTitle;

        protected override void InitializeUI()
        {
            base.InitializeUI();
            // The prefab must contain a txt_Title node, because Select returns null when none is
            // found.
            _txtTitle = Utilities.Select(RootTransformCache, transform, "txt_Title").GetComponent<Text>();
        }

        protected override void InitializeUIClickEvent()
        {
            base.InitializeUIClickEvent();
            Utilities.Select(RootTransformCache, transform, "Button_Close").GetOrAddComponent<ClickEvent>().OnClickCall = Close;
        }

        protected override void InitializeData()
        {
            base.InitializeData();
            HideCanvas();
        }

        public void Show(string title)
        {
            _txtTitle.text = title;
            ShowCanvas();
        }

        protected virtual void Close()
        {
            HideCanvas();
        }
    }

    /// <summary>
    /// 收到事件 TEvent 才開的簡易畫面
    /// </summary>
    public abstract class PlainCanvas<TEvent> : PlainCanvas, IEventListener<TEvent>
    {
        public abstract void OnEventTrigger(TEvent e);

        protected override void RegisterEvent()
        {
            base.RegisterEvent();
            EventMGR.Subscribe<TEvent>(this);
        }

        protected override void UnregisterEvent()
        {
            base.UnregisterEvent();
            EventMGR.UnSubscribe<TEvent>(this);
        }
    }
}
