/*
 * Handler for the character list packet. It converts the whole payload with Json.NET into
 * CharacterListInfo and replaces the copy held in CacheData. Each entry pairs an owned character
 * ID with its skin ID.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Utility
{
    /// <summary>
    /// character|list 角色列表包：存入 CacheData.CharacterListInfo
    /// </summary>
    public class CharacterListComment : IPacketHandler
    {
        public void Process(JObject data)
        {
            CacheData.Inst.CharacterListInfo = data.ToObject<CharacterListInfo>();
        }
    }

    [Serializable]
    public class CharacterListInfo
    {
        /// <summary>
        /// Starts empty, so a payload without a Characters field still yields an empty list.
        /// </summary>
        public List<CharacterDataInfo> Characters = new List<CharacterDataInfo>();
    }

    /// <summary>
    /// 一個已擁有的角色與其裝備中的皮膚
    /// </summary>
    [Serializable]
    public class CharacterDataInfo
    {
        public int CharacterID;
        public int SkinID;
    }
}
