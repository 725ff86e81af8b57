using Cysharp.Threading.Tasks;
using Public;
using Utility;
using Newtonsoft.Json.Linq;
using Public;
using Public.Tools;
using Utility;
using System;
using System.Collections.Generic;
using UnityEngine;
using Cysharp.Threading.Tasks;

namespace QUAMEDOR
{
    public class UserUnselectCardComment :IPacketHandler
    {
        public void Process(JObject data)
        {
            var UserUnselectCard = data.ToObject<UserUnselectCard>();
            // IsOK is not checked.
            if (UserUnselectCard.e == 0 && UserUnselectCard.ErrString == "")
            {
                // The payload sits in the fifth positional slot, userUnselectCard.
                GameEvent.Trigger(GameEventType.UserUnselectCard, QuitRoomType.Null, null, null, UserUnselectCard);
            }
            else
            {
                // Code 400220 fails silently. Any other failure shows the raw code and text as a
                // fading tip.
                if (UserUnselectCard.e != 400220)
                {
                    string msg = string.Format("E:{0}||ErrString:{1}", UserUnselectCard.e, UserUnselectCard.ErrString);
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
