/*
 * Deserialises the packet into a new SelfInfo that replaces CacheData's copy, logs the nickname
 * and raises the lobby In event. JSON fields that are absent keep the class defaults, such as an
 * empty nickname.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Utility
{
    /// <summary>
    /// self|info 自己的資料：存入 CacheData.SelfInfo；登入後連線推送的最後一包，帳號資料到齊即進大廳
    /// </summary>
    public class SelfInfoComment : IPacketHandler
    {
        public void Process(JObject data)
        {
            CacheData.Inst.SelfInfo = data.ToObject<SelfInfo>();
            UnityEngine.Debug.Log($"[SelfInfoComment] {CacheData.Inst.SelfInfo.NickName}");
            LobbyEvent.Trigger(LobbyEventType.In);
        }
    }

    [Serializable]
    public class SelfInfo
    {
        public string NickName = "";
        public int TitleID;
        /// <summary>帳號總積分（入口解鎖看帳號升等表的 SCORE_SUM）</summary>
        public int Score;
    }
}
