using Newtonsoft.Json.Linq;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 對伺服器的請求；回覆由 BaseServicePacketHandler 依 TM 分發
    /// </summary>
    public class ClientSend : Singleton<ClientSend>
    {
        public void Send(string tm, JObject data = null)
        {
            MonoSingleton<WebSocketService>.Inst.Send(tm, data);
        }

        /// <summary>
        /// 離開房間；s 為離場原因
        /// </summary>
        public void UserQuit(string s)
        {
            Send(BaseService.BaseServiceS2CEvent.UserQuit, new JObject { ["s"] = s });
        }

        #region 對戰
        public void UserReady()
        {
            Send(QUAMEDOR.GameNormalS2CEvent.UserReady);
        }

        public void UserSelectCard(int posID)
        {
            Send(QUAMEDOR.GameNormalS2CEvent.UserSelectCard, new JObject { ["PosID"] = posID });
        }

        public void UserUnselectCard(int posID)
        {
            Send(QUAMEDOR.GameNormalS2CEvent.UserUnselectCard, new JObject { ["PosID"] = posID });
        }

        public void UserReleaseSkill(int skillID)
        {
            Send(QUAMEDOR.GameNormalS2CEvent.UserReleaseSkill, new JObject { ["SkillID"] = skillID });
        }

        /// <summary>
        /// 重連後要求目前桌面的快照
        /// </summary>
        public void UserReset()
        {
            Send(QUAMEDOR.GameNormalS2CEvent.UserReset);
        }

        public void UserGiveup(string account)
        {
            Send(QUAMEDOR.GameNormalS2CEvent.UserGiveup, new JObject { ["Account"] = account });
        }

        /// <summary>
        /// 送出表情；key 由回覆的 s 帶回
        /// </summary>
        public void UserEmoji(string emojiName, string key)
        {
            Send(QUAMEDOR.GameNormalS2CEvent.UserEmoji, new JObject { ["EmojiName"] = emojiName, ["s"] = key });
        }
        #endregion
    }
}
