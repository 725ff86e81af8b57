/*
 * Handles QA shortcut replies by storing the latest packet in Last and showing it as a fading tip.
 * When e is zero or absent, the tip shows a copy of the packet without its e field; otherwise it
 * shows the error code with ErrString.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Utility
{
    /// <summary>
    /// QA 捷徑的伺服器回覆（章節完成、技能升級、活動兌換清單）：以提示顯示，最後一筆留在 Last
    /// </summary>
    public class QAReplyComment : IPacketHandler
    {
        public static readonly string[] Targets = { "chapter|characterDone", "character|skillLevelUp", "activity|exchangelist" };

        public static JObject Last;

        public void Process(JObject data)
        {
            Last = data;
            var e = (int?)data["e"] ?? 0;
            var body = new JObject(data);
            body.Remove("e");
            TipEvent.Trigger(TipEventType.Fade, e == 0 ? "[QA] " + body.ToString(Formatting.None) : $"[QA] 失敗 {e} {(string)data["ErrString"]}");
        }
    }
}
