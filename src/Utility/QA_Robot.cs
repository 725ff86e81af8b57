/*
 * EnterGame sends a ready request for the original card game type, then runs actionCloseAll to
 * close the QA screens.
 */
using System;
using UnityEngine;

namespace Utility
{
    /// <summary>
    /// QA「Robot」：以機器人帳號進入對戰；進場後整個 QA 收掉。
    /// </summary>
    public class QA_Robot : MonoBehaviour
    {
        public Action actionCloseAll;

        public void EnterGame()
        {
            ClientSend.Inst.UserReady((int)ECardGameType.EGT_ORIGINAL);
            actionCloseAll?.Invoke();
        }
    }
}
