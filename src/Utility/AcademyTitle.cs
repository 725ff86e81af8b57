/*
 * Groups the title feature: a global switch, the service used to query and equip titles, display
 * names and fallback texts. AcademyTitleNetService sends requests through ClientSend and keeps a
 * FIFO queue of callbacks for each request kind. Incoming replies must be passed to OnListReply or
 * OnEquipReply, which pair each reply with the oldest waiting callback. When the socket is closed,
 * both calls reply null at once without queuing anything.
 */
using System;
using System.Collections.Generic;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 教育版稱號：開關、名稱與伺服器服務
    /// </summary>
    public static class AcademyTitle
    {
        public static bool Enabled = true;

        /// <summary>
        /// The field is typed as the concrete class, which exposes OnListReply and OnEquipReply;
        /// the interface has neither.
        /// </summary>
        public static readonly AcademyTitleNetService NetService = new AcademyTitleNetService();

        /// <summary>沒有連線時為 null（稱號庫不開）</summary>
        public static IAcademyTitleService Service = NetService;

        /// <summary>稱號的官方名稱（道具表 TitleID 列的 MESSAGE_ID）</summary>
        public static string DisplayName(int titleID)
        {
            return TitleBadgeView.GetOfficialName(titleID);
        }
    }

    public interface IAcademyTitleService
    {
        void QueryList(Action<AcademyTitleListReply> onReply);
        void Equip(int titleID, Action<AcademyTitleEquipReply> onReply);
    }

    /// <summary>
    /// 經 socket 查詢 / 裝備稱號；回覆依送出順序回呼。socket 沒開時立刻回 null（失敗）。
    /// </summary>
    public class AcademyTitleNetService : IAcademyTitleService
    {
        /// <summary>
        /// Replies are matched to callbacks only by arrival order, and nothing ties a given reply
        /// to its own request.
        /// </summary>
        private readonly Queue<Action<AcademyTitleListReply>> _list = new Queue<Action<AcademyTitleListReply>>();
        private readonly Queue<Action<AcademyTitleEquipReply>> _equip = new Queue<Action<AcademyTitleEquipReply>>();

        public void QueryList(Action<AcademyTitleListReply> onReply)
        {
            if (!MonoSingleton<WebSocketService>.Inst.IsOpen)
            {
                // A null reply signals failure, so every callback must check for null before
                // reading fields.
                onReply?.Invoke(null);
                return;
            }
            // A null onReply is still queued so it keeps its place in the order; when it is
            // dequeued, the null-conditional skips the call.
            _list.Enqueue(onReply);
            ClientSend.Inst.AcademyTitleList();
        }

        public void Equip(int titleID, Action<AcademyTitleEquipReply> onReply)
        {
            if (!MonoSingleton<WebSocketService>.Inst.IsOpen)
            {
                onReply?.Invoke(null);
                return;
            }
            _equip.Enqueue(onReply);
            ClientSend.Inst.AcademyTitleEquip(titleID);
        }

        public void OnListReply(AcademyTitleListReply reply)
        {
            // A reply that arrives with no callback waiting is dropped.
            if (_list.Count > 0) _list.Dequeue()?.Invoke(reply);
        }

        public void OnEquipReply(AcademyTitleEquipReply reply)
        {
            if (_equip.Count > 0) _equip.Dequeue()?.Invoke(reply);
        }
    }

    [Serializable]
    public class AcademyTitleEntry
    {
        public int TitleID;
        public bool IsOwned;
    }

    [Serializable]
    public class AcademyTitleListReply
    {
        /// <summary>
        /// The service also passes null instead of an object like this one when the socket is
        /// closed.
        /// </summary>
        public bool IsSuccess;
        public int e;
        public string ErrString;
        public int EquippedTitleID;
        public List<AcademyTitleEntry> Titles = new List<AcademyTitleEntry>();
    }

    [Serializable]
    public class AcademyTitleEquipReply
    {
        public bool IsSuccess;
        public int e;
        public string ErrString;
        public int EquippedTitleID;
    }

    /// <summary>
    /// 教育版文案
    /// </summary>
    public static class AcademyText
    {
        /// <summary>
        /// Each text gives FallbackText.Get three language versions after its first argument:
        /// traditional Chinese, simplified Chinese and English.
        /// </summary>
        public static string NickCaption => FallbackText.Get("", "請輸入新的名稱", "请输入新的名称", "Enter a new name");
        public static string LoadFailed => FallbackText.Get("", "讀取失敗，請稍後再試", "读取失败，请稍后再试", "Failed to load. Please try again later.");
        public static string TitleEquipped => FallbackText.Get("", "裝備中", "装备中", "Equipped");
        public static string TitleNotOwned => FallbackText.Get("", "未持有", "未持有", "Not owned");
        public static string TitleNotOwnedTip => FallbackText.Get("", "尚未取得此稱號", "尚未取得此称号", "You don't own this title yet");
        public static string ToggleFailed => FallbackText.Get("", "裝備失敗，請稍後再試", "装备失败，请稍后再试", "Failed to equip. Please try again later.");

        /// <summary>收藏庫名稱，例如 "Title" → 稱號庫</summary>
        public static string CollectionName(string kind)
        {
            switch (kind)
            {
                case "Title": return FallbackText.Get("", "稱號庫", "称号库", "Titles");
                // Any kind other than Title is returned as given, without translation.
                default: return kind;
            }
        }
    }
}
