/*
 * Handles the server's ready reply. Success records the requested match type and publishes the
 * UserReady payload. Failure resets the matching screens and shows the error as a fade tip. For
 * group and club race group matches it also shows a dialog and leaves the room.
 */
using Cysharp.Threading.Tasks;
using Public;
using Utility;
using Utility.Singleton;
using Newtonsoft.Json.Linq;
using Public.Tools;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QUAMEDOR
{
    public class UserReadyComment :IPacketHandler
    {
        public void Process(JObject data)
        {
            var userReady = data.ToObject<UserReady>();

            if (userReady.e == 0 && userReady.ErrString == "")
            {
                // 要求的對戰模式即本局模式（配對畫面在快照前就讀它；快照再依伺服器覆寫）
                CacheData.Inst.SetCardGameType(ClientSend.Inst.ReadyMatchType);
                // The payload goes in the third position, which is the userReady parameter of
                // GameEvent.Trigger.
                GameEvent.Trigger(GameEventType.UserReady, QuitRoomType.Null, userReady);
            }
            else
            {
                NormalMatchEvent.Trigger(NormalMatchEventType.ErorrReady);
                string msg = string.Format("E:{0}||ErrString:{1}", userReady.e, userReady.ErrString);
                TipEvent.Trigger(TipEventType.Fade, msg);
                // The match type read here is the one cached before this reply, so the failure
                // path branches on whatever mode was set earlier.
                bool isClubRaceGroup = CacheData.Inst.GetCardGameType() == (int)CardGameTypeEnum.ClubRaceGroup;
                if (isClubRaceGroup)
                {
                    ClubRaceGroupMatchEvent.Trigger(ClubRaceGroupMatchEventType.OnReady);
                }
                else
                {
                    GroupMatchEvent.Trigger(GroupMatchEventType.OnReady);
                }
                if (CacheData.Inst.GetCardGameType() == (int)CardGameTypeEnum.GroupMatch || isClubRaceGroup)
                {
                    // The dialog is not awaited, so QuitRoom fires at once while the box is still
                    // open.
                    ErrorMessage(msg).Forget();
                    GameEvent.Trigger(GameEventType.QuitRoom);
                }
            }
        }
        async UniTaskVoid ErrorMessage(string msg)
        {
            await MonoSingleton<BaseServiceLocator>.Inst.GetService<CanvasMessageBox>().ShowOKWindowResult("", msg);
        }
    }

    [Serializable]
    public class UserReady
    {
        public int e;
        public bool IsOK;
        public string s = "";
        public string ErrString = "";
        /// <summary>
        /// Nested list as sent by the server; this handler does not read it.
        /// </summary>
        public List<List<int>> UseSkills;
    }



}
