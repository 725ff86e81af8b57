/*
 * Holds battle and session state in singletons and static classes: game-mode and screen enums,
 * tutorial progress, result-screen creation, stun and sleep flags for both sides, the last
 * reconnect table state, and bot nicknames. GameCreate loads a result canvas by key and keeps only
 * the newest one. BotNickNameTool remembers the first nickname seen for each account and writes it
 * back onto later player lists.
 */
using System.Collections.Generic;
using QUAMEDOR;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 對戰模式（MatchType / CacheData 的 CardGameType）
    /// </summary>
    public enum CardGameTypeEnum
    {
        /// <summary>
        /// Values are explicit and not consecutive, so converting an int match type needs a cast
        /// and may give a value with no name here.
        /// </summary>
        GroupMatch = 3,
        MainlandPk = 4,
        ClubRaceGroup = 8,
        CharacterStoryPk = 41,
    }

    /// <summary>
    /// 目前所在畫面（CacheData.GetNowPosition）
    /// </summary>
    public enum NowPosition
    {
        Lobby,
        Game,
        MatchFight,
        CharacterInfo,
        CharacterSkin,
        UserProfile,
        UserProfileEditorName,
        UserProfileIconSet,
    }

    /// <summary>
    /// 教學狀態
    /// </summary>
    public class TutorialData : Singleton<TutorialData>
    {
        public bool IsTutorial;
        public int TutorialStep;
        /// <summary>教學長轉場已顯示</summary>
        public bool IsShowTutorialLoading;
    }

    /// <summary>
    /// 對戰場景建立狀態；IsCreateFinish 之前只更新快取
    /// </summary>
    public class GameCreate : Singleton<GameCreate>
    {
        public bool IsCreateFinish;

        /// <summary>
        /// 目前的結算畫面（同時只留一個）
        /// </summary>
        public UnityEngine.GameObject ResultCanvas { get; private set; }

        public void CloneVictory(System.Action onCloned) { CloneResult("CanvasVictory", onCloned).Forget(); }
        public void CloneDefeat(System.Action onCloned) { CloneResult("CanvasDefeat", onCloned).Forget(); }
        public void CloneTie(System.Action onCloned) { CloneResult("CanvasTie", onCloned).Forget(); }
        public void CloneFriendPKVictory(System.Action onCloned) { CloneResult("CanvasFriendPKVictory", onCloned).Forget(); }
        public void CloneFriendPKDefeat(System.Action onCloned) { CloneResult("CanvasFriendPKDefeat", onCloned).Forget(); }
        public void CloneFriendPKTie(System.Action onCloned) { CloneResult("CanvasFriendPKTie", onCloned).Forget(); }

        /// <summary>
        /// 載入結算畫面並取代前一個，建立後呼叫 onCloned；載入失敗不呼叫
        /// </summary>
        private async Cysharp.Threading.Tasks.UniTaskVoid CloneResult(string key, System.Action onCloned)
        {
            var result = await AddressablesManager.LoadAssetAsync<UnityEngine.GameObject>(key);
            if (!result.Succeeded)
            {
                return;
            }
            // The previous canvas is destroyed only after the new load succeeds, so a failed load
            // leaves the old result screen in place.
            if (ResultCanvas != null)
            {
                UnityEngine.Object.Destroy(ResultCanvas);
            }
            // There is no DontDestroyOnLoad here, unlike BaseCreate's screens, so the instance
            // belongs to the active scene.
            ResultCanvas = UnityEngine.Object.Instantiate(result.Value);
            ResultCanvas.name = key;
            onCloned?.Invoke();
        }
    }

    /// <summary>
    /// 我方 / 敵方角色的暈眩、睡眠狀態
    /// </summary>
    public class CharacterUserStatus : Singleton<CharacterUserStatus>
    {
        public bool Stun;
        public bool Sleep;
        public bool IsStun() { return Stun; }
        public bool IsSleep() { return Sleep; }
        /// <summary>
        /// The chained assignment sets both flags to false in one statement.
        /// </summary>
        public void Initialize() { Stun = Sleep = false; }
    }

    public class CharacterEnemyStatus : Singleton<CharacterEnemyStatus>
    {
        public bool Stun;
        public bool Sleep;
        public bool IsStun() { return Stun; }
        public bool IsSleep() { return Sleep; }
        public void Initialize() { Stun = Sleep = false; }
    }

    /// <summary>
    /// 角色型態皮膚的疊層（沒有疊層的來源，清除無事可做）
    /// </summary>
    public static class CharacterFormSkin
    {
        public static void ClearLayerStacks()
        {
        }
    }

    /// <summary>
    /// 靜音（耳聾）狀態（沒有讀它的地方，重設無事可做）
    /// </summary>
    public static class DeafenController
    {
        public static void Reset()
        {
        }
    }

    /// <summary>
    /// 對戰分析紀錄：最近一次重連 Reset 的桌面狀態
    /// </summary>
    public static class AnalyticsBattleTracker
    {
        public static string LastResetTableState;

        public static void OnUserReset(string tableState)
        {
            // Only the latest value is kept; each reset overwrites it.
            LastResetTableState = tableState;
        }
    }

    /// <summary>
    /// 機器人暱稱：同一場對戰記住每個帳號第一次出現的暱稱，重連與下一回合照用，名字不會變
    /// </summary>
    public static class BotNickNameTool
    {
        /// <summary>
        /// Keyed by account, and nothing in this class clears it, so names survive RestoreMatch and
        /// later ApplyTableInit calls.
        /// </summary>
        private static readonly Dictionary<string, string> _names = new Dictionary<string, string>();
        public static long RoundID;
        public static int MatchType;

        /// <summary>
        /// 恢復本場：已記住的暱稱保留，回合資料重來
        /// </summary>
        public static void RestoreMatch()
        {
            // Only the round id resets; the name map is left alone, which keeps nicknames stable
            // across a reconnect.
            RoundID = 0;
        }

        public static void ApplyTableInit(long roundID, List<Player> players, int matchType)
        {
            RoundID = roundID;
            MatchType = matchType;
            Apply(players);
        }

        public static void Apply(List<Player> players)
        {
            if (players == null) return;
            foreach (var p in players)
            {
                // Players that are null or have no account are skipped, so they are neither
                // renamed nor recorded.
                if (p == null || string.IsNullOrEmpty(p.Account)) continue;
                // Example: account A first arrives as "Kit" and later as "Rex"; the second list's
                // player is renamed back to "Kit".
                if (_names.TryGetValue(p.Account, out var name)) p.NickName = name;
                else _names[p.Account] = p.NickName;
            }
        }
    }
}
