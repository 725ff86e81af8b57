/*
 * Handles the activity list packet by deserializing the whole JSON payload into ActivityListInfo
 * and assigning it to CacheData, so each packet replaces the earlier list rather than merging into
 * it.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Utility
{
    /// <summary>
    /// activity|list 抽卡活动列表：存入 CacheData.ActivityListInfo
    /// </summary>
    public class ActivityListComment : IPacketHandler
    {
        public void Process(JObject data)
        {
            CacheData.Inst.ActivityListInfo = data.ToObject<ActivityListInfo>();
        }
    }

    [Serializable]
    public class ActivityListInfo
    {
        public List<ActivityInfo> List = new List<ActivityInfo>();
    }

    [Serializable]
    public class ActivityInfo
    {
        public int ActivityID;
        public string Name = "";
    }
}
