/*
 * Opens lobby screens on demand. Most Clone and Open methods go through Register, which adds a
 * screen to LobbyServiceLocator only when it is missing and then runs the callback at once. Show
 * displays a registered PlainCanvas with a title. Clone is a separate Addressables path that keeps
 * one instance per address. UICreationService uses the same helpers for the store, gacha, main
 * story, character and obtained-character screens.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 大廳畫面的建立：依位址從 Addressables 載入 prefab，第一次建立實例，之後重用，再回呼。
    /// </summary>
    public class LobbyCreate : Singleton<LobbyCreate>
    {
        /// <summary>
        /// Maps an address to its spawned instance. A destroyed object compares equal to null in
        /// Unity, so the next Clone rebuilds it.
        /// </summary>
        private readonly Dictionary<string, GameObject> _instances = new Dictionary<string, GameObject>();

        /// <summary>載入失敗時回呼 null</summary>
        public void CloneThemeMiniGame(string address, Action<GameObject> callback)
        {
            Clone(address, callback);
        }

        public void CloneSocietiesShop(Action callback) => Register<CanvasSocietiesShop>(callback);

        /// <summary>社團說明 tooltip：LobbyMGR 已登記的畫面（未登記時登記一個），再回呼</summary>
        public void CloneSocietiesTip(Action callback)
        {
            // Follows the same rule as Register: RegisterMono runs only when the tip is missing,
            // and the callback runs synchronously either way.
            if (!LobbyServiceLocator.Inst.TryGetService(out Lobby.CanvasSocietiesTip _))
                LobbyServiceLocator.Inst.RegisterMono<Lobby.CanvasSocietiesTip>(null);
            callback?.Invoke();
        }

        public void CloneChatList(Action callback) => Register<CanvasChatList>(callback);
        public void CloneSocietiesNews(Action callback) => Register<CanvasSocietiesNews>(callback);
        public void CloneSocietiesInfo(Action callback) => Register<CanvasSocietiesInfo>(callback);
        public void CloneSupportCenter(Action callback) => Register<CanvasSupportCenter>(callback);
        public void CloneStudentSkill(Action callback) => Register<CanvasStudentSkill>(callback);
        public void CloneSkillDemo(Action callback) => Register<CanvasSkillDemo>(callback);

        /// <summary>通行證三個畫面：主畫面等 passticket|info 回包才顯示，說明與進階獎勵由主畫面開</summary>
        public void CloneBattlePass(Action callback) => Register<CanvasBattlePass>(callback);
        public void ClonePassInstructions(Action callback) => Register<CanvasPassInstructions>(callback);
        public void CloneAdvancedRewardsManage(Action callback) => Register<CanvasAdvancedRewardsManage>(callback);
        public void CloneTiroFrame(Action callback) => Register<Lobby.CanvasTiroFrame>(callback);

        /// <summary>SP1 活動頁與其兌換頁：建好即顯示</summary>
        public void CloneSP1(Action callback) => Register<CanvasSP1>(() => Show<CanvasSP1>("SP1 活動", callback));
        /// <summary>
        /// Register runs the lambda, so the page is shown with its title before the caller's
        /// callback runs.
        /// </summary>
        public void CloneSP1Exchange(Action callback) => Register<CanvasSP1Exchange>(() => Show<CanvasSP1Exchange>("SP1 兌換", callback));

        /// <summary>顯示已登記的簡易畫面，再回呼</summary>
        public static void Show<T>(string title, Action callback) where T : PlainCanvas
        {
            // T must already be registered, which is why the callers reach Show only from
            // Register's callback.
            LobbyServiceLocator.Inst.GetService<T>().Show(title);
            callback?.Invoke();
        }

        /// <summary>畫面未登記時登記到 LobbyServiceLocator（依型別名載入畫面），再回呼</summary>
        public static void Register<T>(Action callback) where T : Component
        {
            // Skipping registration when the screen is present keeps repeated opens from
            // registering the same screen twice.
            if (!LobbyServiceLocator.Inst.TryGetService(out T _))
                LobbyServiceLocator.Inst.RegisterMono<T>(null);
            callback?.Invoke();
        }

        public void Clone(string address, Action<GameObject> callback)
        {
            // A cache hit calls back synchronously; a destroyed instance fails the null check and
            // goes on to load again.
            if (_instances.TryGetValue(address, out var existing) && existing != null)
            {
                callback?.Invoke(existing);
                return;
            }
            // The callback is attached to the handle and runs when the load completes.
            var handle = Addressables.LoadAssetAsync<GameObject>(address);
            handle.Completed += h =>
            {
                // On failure the caller gets null and nothing is cached, so a later call tries the
                // load again.
                if (h.Status != AsyncOperationStatus.Succeeded || h.Result == null)
                {
                    Debug.LogError($"[LobbyCreate] {address} 載入失敗");
                    callback?.Invoke(null);
                    return;
                }
                // This is checked again because two Clone calls for one address can both start
                // loading; the second to finish reuses the first instance.
                if (!_instances.TryGetValue(address, out var go) || go == null)
                {
                    go = UnityEngine.Object.Instantiate(h.Result);
                    // Instantiate adds "(Clone)" to the name; resetting it keeps the prefab's
                    // name.
                    go.name = h.Result.name;
                    _instances[address] = go;
                }
                callback?.Invoke(go);
            };
        }
    }

    /// <summary>
    /// 開啟其他模組的畫面（商城等）
    /// </summary>
    public class UICreationService : Singleton<UICreationService>
    {
        /// <summary>主線劇情頁建好後回呼（回呼送 MainStoryEvent 開頁）</summary>
        public void OpenMainStory(Action onOpened) => LobbyCreate.Register<CanvasMainStory>(onOpened);

        /// <summary>角色頁（含學員技能頁）建好後回呼（回呼送 GoTo Character 切頁）</summary>
        public void OpenCharacter(Action onOpened) => LobbyCreate.Register<CanvasCharacter>(() => LobbyCreate.Register<CanvasStudentSkill>(onOpened));

        /// <summary>
        /// The gacha screen is registered before Show displays it with its title.
        /// </summary>
        public void OpenGacha(Action onOpened) => LobbyCreate.Register<CanvasGacha>(() => LobbyCreate.Show<CanvasGacha>("轉蛋", onOpened));

        /// <summary>從導流開商城：商城開好即結束等待</summary>
        public void OpenStore() => OpenStore(StoreTarget.None, true);

        /// <summary>isDelayStartWait：呼叫端已開等待，畫面開好後才結束等待</summary>
        public void OpenStore(StoreTarget target, bool isDelayStartWait = false)
        {
            // Registration happens before GoTo is sent, so the store screen exists when listeners
            // handle the jump.
            LobbyCreate.Register<CanvasStore>(null);
            LobbyEvent.Trigger(LobbyEventType.GoTo, LobbyTarget.Shop, target);
            if (isDelayStartWait)
            {
                // Example: OpenStore() passes true, so the caller's waiting overlay ends right
                // after GoTo; OpenStore(target) leaves it open.
                WaitingEvent.Trigger(WaitingEventType.EndWaiting);
            }
        }

        /// <summary>獲得角色展示：ids 為 null 時只展示 characterId；畫面開好後呼叫 onDone</summary>
        public void OpenGetCharacter(int characterId, List<int> ids, Action onDone)
        {
            LobbyCreate.Register<CanvasGetCharacter>(null);
            // Example: ids null and characterId 5 open with [5]; a non-null ids list is used as
            // given, and characterId is ignored.
            LobbyServiceLocator.Inst.GetService<CanvasGetCharacter>().Open(ids ?? new List<int> { characterId });
            // onDone runs synchronously once Open returns.
            onDone?.Invoke();
        }
    }
}
