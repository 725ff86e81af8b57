/*
 * Handles the server's quit reply. On success it clears the friend-fight flags. Then, depending on
 * the sender string s, it either leaves the room after a round-end timeout or tells the player why
 * a friend invite failed. Invite failures are shown by an async dialog that maps s to a localized
 * message, waits for OK and then closes the box.
 */
using Cysharp.Threading.Tasks;
using Public;
using Utility;
using Utility.Localization;
using Utility.Singleton;
using Newtonsoft.Json.Linq;
using Public.Tools;
using System;
using UnityEngine;

namespace QUAMEDOR
{
    public class UserQuitComment :IPacketHandler
    {
        /// <summary>
        /// Localization keys passed to GetLocalizedString; unknown sender strings fall back to
        /// KeyRoomDismissed.
        /// </summary>
        private const string KeyInviteTimeup = "7056";
        private const string KeyInviteRejected = "8010";
        private const string KeyRoomDismissed = "8093";
        private const string KeyInviteBusy = "8001";
        private const string SenderRoundEndTimeupQuit = "RoundEndTimeupQuit";
        public void Process(JObject data)
        {
            var info = data.ToObject<UserQuitInfo>();

            // All three checks must pass; any server error, or IsOK being false, leaves every flag
            // untouched.
            if (info.e == 0 && info.ErrString == "" && info.IsOK == true)
            {
                CacheData.Inst.IsFriendFight = false;
                // An empty s means a plain quit: only IsFriendFight is cleared, and no further
                // event or dialog follows.
                if (info.s != "")
                {   
                    GameData.Inst.IsFriendPK = false;
                    Lobby.FriendListEvent.Trigger(Lobby.FriendListEventType.UserQuitFight);
                    
                    if (info.s == SenderRoundEndTimeupQuit)
                    {
                        // A round-end timeout quit leaves the room only while the service state is
                        // GameNormal; in any other state nothing more happens.
                        if (CacheData.Inst.NowState == BaseService.BaseServiceState.GameNormal)
                        {
                            GameEvent.Trigger(GameEventType.QuitRoom);
                        }
                    }
                    else
                    {
                        // Forget starts the dialog without blocking Process, so the dialog
                        // outlives this call.
                        FailInviteFriend(info.s).Forget();
                    }
                }
            }
        }

        //string事件發送者
        async UniTaskVoid FailInviteFriend(string errString = "")
        {
            string messageCode;
            string message;
            switch (errString)
            {
                case "FriendInviteTimeup":         
                    messageCode = KeyInviteTimeup;
                    break;
                
                case "FriendRejectFight":         
                    messageCode = KeyInviteRejected;
                    break;
                case "FriendBusyFight":         
                    messageCode = KeyInviteBusy;
                    break;
                // Any other non-empty s logs a warning and still shows the room-dismissed message.
                default:
                    Debug.LogWarning("[UserQuitComment] 未對應的邀請失敗 s:" + errString);
                    messageCode = KeyRoomDismissed;
                    break;
            }
            
            message = MonoSingleton<LocalizationMGR>.Inst.GetLocalizedString(messageCode);
            string title = MonoSingleton<LocalizationMGR>.Inst.GetLocalizedString("8219");
            MessageBox messageBox = MonoSingleton<BaseServiceLocator>.Inst.GetService<CanvasMessageBox>().ShowOKWindow(title, message, false, true);
            // The box stays open until the player answers and is closed explicitly afterwards.
            await messageBox.GetReplyAsync();
            MonoSingleton<BaseServiceLocator>.Inst.GetService<CanvasMessageBox>().Close(messageBox);
        }
        async UniTaskVoid FailQuitRoom(int e = 0, String errString = "")
        {
            // Shows the raw error code and text; only a Confirm answer leads to QuitRoom.
            string msg = string.Format("E:{0}||ErrString:{1}", e, errString);
            var result = await MonoSingleton<BaseServiceLocator>.Inst.GetService<CanvasMessageBox>().ShowOKWindowResult("", msg);
            if (result == MessageBox.BoxResult.Confirm)
            {
                GameEvent.Trigger(GameEventType.QuitRoom);
            }
        }
    }


    [Serializable]
    public class UserQuitInfo
    {
        public int e;
        public string s = "";
        public bool IsOK;
        public string ErrString = "";
    }
}
