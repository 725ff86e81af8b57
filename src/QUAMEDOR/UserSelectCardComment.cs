/*
 * Handles the server's card-select reply: success publishes the UserSelectCard payload, and any
 * error publishes UserSelectCardError with no payload.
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
    public class UserSelectCardComment :IPacketHandler
    {
        public void Process(JObject data)
        {
            var userSelectCard = data.ToObject<UserSelectCard>();
            if (userSelectCard.e == 0 && userSelectCard.ErrString == "")
            {
                // The payload is the fourth positional argument, which is the userSelectCard
                // parameter.
                GameEvent.Trigger(GameEventType.UserSelectCard, QuitRoomType.Null, null, userSelectCard);
            }
            else
            {
                GameEvent.Trigger(GameEventType.UserSelectCardError);
            }
        }
    }

    [Serializable]
    public class UserSelectCard
    {
        public int e;
        public bool IsOK;
        public string s = "";
        public string ErrString = "";
        /// <summary>
        /// Starts empty, so a reply without a PosIDs field still gives a list.
        /// </summary>
        public List<int> PosIDs = new List<int>();
    }


}
