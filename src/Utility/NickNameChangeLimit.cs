/*
 * Sends one nickname change at a time and applies the server's answer. ConfirmAndSend records the
 * name and callback, starts the waiting indicator and sends the rename. OnReply ends waiting and
 * clears that state, then either shows the server's error text or stores the returned name, shows
 * a tip and runs the callback.
 */
using System;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Utility.Localization;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 改名：登入後可改；送出後等伺服器回覆（名稱重複等由伺服器拒絕）。
    /// </summary>
    public static class NickNameChangeLimit
    {
        private static Action _onDone;
        private static string _pendingName;

        public static bool CanChange => CacheData.Inst.SelfInfo != null;

        public static string CostHint => FallbackText.Get("", "改名不需花費", "改名不需花费", "Renaming is free");

        public static void ConfirmAndSend(string newName, Action onDone)
        {
            // While a request is pending, further calls are ignored and their callbacks never run.
            if (!string.IsNullOrEmpty(_pendingName))
            {
                return;
            }
            _pendingName = newName;
            _onDone = onDone;
            WaitingEvent.Trigger(WaitingEventType.StartWaiting);
            ClientSend.Inst.Rename(newName);
        }

        /// <summary>user|rename 的回覆</summary>
        public static void OnReply(JObject data)
        {
            WaitingEvent.Trigger(WaitingEventType.EndWaiting);
            // State is cleared before the result is checked, so a rejected name also unlocks the
            // next request; on rejection the callback is dropped.
            var done = _onDone;
            _onDone = null;
            _pendingName = null;
            if ((bool?)data["IsOK"] != true)
            {
                BaseServiceLocator.Inst.GetService<CanvasMessageBox>()
                    .ShowOKWindowResult(string.Empty, (string)data["ErrString"] ?? string.Empty, false).Forget();
                return;
            }
            CacheData.Inst.SelfInfo.NickName = (string)data["NickName"];
            TipEvent.Trigger(TipEventType.Fade, FallbackText.Get("", "名稱已修改", "名称已修改", "Name changed"));
            done?.Invoke();
        }
    }
}
