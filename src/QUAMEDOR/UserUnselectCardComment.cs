/*
 * Handles the server's card-unselect reply: success publishes the UserUnselectCard payload, and
 * errors show the raw code and text as a fade tip.
 */
using Cysharp.Threading.Tasks;
using Public;
using Utility;
using Newtonsoft.Json.Linq;
using Public.Tools;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QUAMEDOR
{
    public class UserUnselectCardComment :IPacketHandler
    {
        public void Process(JObject data)
        {
            var userUnselectCard = data.ToObject<UserUnselectCard>();
            if (userUnselectCard.e == 0 && userUnselectCard.ErrString == "")
            {
                // The payload is the fifth positional argument, which is the userUnselectCard
                // parameter.
                GameEvent.Trigger(GameEventType.UserUnselectCard, QuitRoomType.Null, null, null, userUnselectCard);
            }
            else
            {
                // Error 400220 is dropped silently: no tip and no event follow.
                if (userUnselectCard.e != 400220)
                {
                    string msg = string.Format("E:{0}||ErrString:{1}", userUnselectCard.e, userUnselectCard.ErrString);
                    TipEvent.Trigger(TipEventType.Fade, msg);
                }
            }
        }
    }

    [Serializable]
    public class UserUnselectCard
    {
        public int e;
        public bool IsOK;
        public string s = "";
        public string ErrString = "";
        public List<int> PosIDs = new List<int>();
    }


}
