/*
 * Message windows cloned from a hidden template. Each ShowOKWindow or ShowSubmitWindow call adds a
 * new sibling after the open ones, so it draws on top, and the canvas hides once the last box is
 * closed. Callers own the returned box and pass it to Close. ShowOKWindowResult is the exception
 * and closes its own box.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Utility.Other;

namespace Utility
{
    /// <summary>
    /// 訊息視窗：OK 視窗與確認（Submit）視窗。每次開窗由樣板 MessageBox 複製一個，可同時多個，後開的在上。
    /// </summary>
    public class CanvasMessageBox : BaseUIController
    {
        private MessageBox _template;
        private readonly List<MessageBox> _boxes = new List<MessageBox>();

        protected override void InitializeUI()
        {
            base.InitializeUI();
            _template = Utilities.Select(RootTransformCache, transform, "MessageBox").GetComponent<MessageBox>();
            // The template stays inactive, so only clones are ever visible.
            _template.gameObject.SetActive(false);
        }

        protected override void InitializeData()
        {
            base.InitializeData();
            HideCanvas();
        }

        /// <summary>
        /// 只有確定鈕的視窗（isShowCancel 另顯示取消鈕，isDimClose 點背景回覆取消）
        /// </summary>
        public MessageBox ShowOKWindow(string title, string content, bool isShowCancel = false, bool isDimClose = false)
        {
            return Open(title, content, isShowCancel, isDimClose);
        }

        /// <summary>
        /// 開 OK 視窗，等回覆後關閉並回傳結果
        /// </summary>
        public async UniTask<MessageBox.BoxResult> ShowOKWindowResult(string title, string content, bool isShowCancel = false)
        {
            var box = ShowOKWindow(title, content, isShowCancel);
            try
            {
                return await box.GetReplyAsync();
            }
            finally
            {
                // The finally block closes the box even if awaiting the reply throws or is
                // cancelled.
                Close(box);
            }
        }

        /// <summary>
        /// 確定／取消視窗
        /// </summary>
        public MessageBox ShowSubmitWindow(string title, string content)
        {
            return Open(title, content, true, false);
        }

        public void Close(MessageBox box)
        {
            _boxes.Remove(box);
            if (box != null) Destroy(box.gameObject);
            // Also drops entries that Unity already reports as destroyed, so a box destroyed
            // elsewhere does not keep the canvas shown.
            _boxes.RemoveAll(b => b == null);
            if (_boxes.Count == 0) HideCanvas();
        }

        private MessageBox Open(string title, string content, bool isShowCancel, bool isDimClose)
        {
            ShowCanvas();
            var box = Instantiate(_template.gameObject, transform).GetComponent<MessageBox>();
            // The suffix is the number of open boxes, so names can repeat. After opening two and
            // closing the first, the next box is again MessageBox_1.
            box.name = "MessageBox_" + _boxes.Count;
            box.gameObject.SetActive(true);
            box.Setup(title, content, isShowCancel, isDimClose);
            _boxes.Add(box);
            return box;
        }
    }
}
