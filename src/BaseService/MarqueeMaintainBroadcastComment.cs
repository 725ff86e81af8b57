/*
 * Stores the newest maintenance broadcast as a typed object, built from the packet JSON by
 * Newtonsoft's ToObject. Each packet replaces the previous one outright, so readers of Last see a
 * single announcement at a time.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Utility;

namespace BaseService
{
    /// <summary>
    /// marquee|maintainBroadcast 維護跑馬燈；最近一次的內容保存在 Last
    /// </summary>
    public class MarqueeMaintainBroadcastComment : IPacketHandler
    {
        public static MarqueeMaintainBroadcastInfo Last;

        public void Process(JObject data)
        {
            // ToObject matches JSON property names to these public fields; a later packet,
            // including one with IsCancel set, fully replaces the earlier object.
            Last = data.ToObject<MarqueeMaintainBroadcastInfo>();
        }
    }

    [Serializable]
    public class MarqueeMaintainBroadcastInfo
    {
        public int MarqueeID;
        /// <summary>
        /// Starts as an empty list, so an instance created without JSON can be iterated without a
        /// null check.
        /// </summary>
        public List<MaintainMessageLanguageInfo> Messages = new List<MaintainMessageLanguageInfo>();
        public long StartTime;
        public long EndTime;
        public long ServerTime;
        public bool IsCancel;
    }

    /// <summary>
    /// 單一語系的維護訊息（LanguageType 如 zh-TW、en-US）
    /// </summary>
    [Serializable]
    public class MaintainMessageLanguageInfo
    {
        public string LanguageType = "";
        public string Title = "";
        public string Content = "";
    }
}
