/*
 * Handles the server's skill release reply: success forwards the payload as a UserReleaseSkill
 * event, and failure shows a fade tip whose text depends on the error code.
 */
using Cysharp.Threading.Tasks;
using Public;
using Utility;
using Utility.Singleton;
using Newtonsoft.Json.Linq;
using Public.Tools;
using System;
using UnityEngine;

namespace QUAMEDOR
{
    public class UserReleaseSkillComment : IPacketHandler
    {
        public void Process(JObject data)
        {
            var userReleaseSkill = data.ToObject<UserReleaseSkill>();

            if (userReleaseSkill.e == 0 && userReleaseSkill.ErrString == "")
            {
                // The payload is the sixth positional argument, matching the userReleaseSkill
                // parameter.
                GameEvent.Trigger(GameEventType.UserReleaseSkill, QuitRoomType.Null, null, null, null, userReleaseSkill);
            }
            else
            {
                string msg;
                switch (userReleaseSkill.e)
                {
                    // Two specific codes show localized text. Every other error shows the raw code
                    // and text, including e == 0 with a non-empty ErrString.
                    case 400227:
                        msg = MonoSingleton<Utility.Localization.LocalizationMGR>.Inst.GetLocalizedString("100");
                        break;
                    case 400228:
                        msg = MonoSingleton<Utility.Localization.LocalizationMGR>.Inst.GetLocalizedString("899");
                        break;
                    default:
                        msg = string.Format("E:{0}||ErrString:{1}", userReleaseSkill.e, userReleaseSkill.ErrString);
                        break;

                }
                TipEvent.Trigger(TipEventType.Fade, msg);
            }
        }
    }

    [Serializable]
    public class UserReleaseSkill
    {
        public int e;
        public bool IsOK;
        public string s = "";
        public string ErrString = "";
    }


}
