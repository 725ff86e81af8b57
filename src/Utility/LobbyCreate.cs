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

        /// <summary>SP1 活動畫面不在此程式內：只記錄後回呼</summary>
        public void CloneBattlePass(Action callback) => Done("BattlePass", callback);
        public void ClonePassInstructions(Action callback) => Done("PassInstructions", callback);
        public void CloneAdvancedRewardsManage(Action callback) => Done("AdvancedRewardsManage", callback);
        public void CloneTiroFrame(Action callback) => Done("TiroFrame", callback);

        private static void Done(string name, Action callback)
        {
            Debug.Log("[LobbyCreate] " + name);
            callback?.Invoke();
        }

        public void CloneSP1(Action callback)
        {
            Debug.Log("[LobbyCreate] SP1");
            callback?.Invoke();
        }

        public void CloneSP1Exchange(Action callback)
        {
            Debug.Log("[LobbyCreate] SP1Exchange");
            callback?.Invoke();
        }

        /// <summary>畫面未登記時登記到 LobbyServiceLocator（依型別名載入畫面），再回呼</summary>
        private static void Register<T>(Action callback) where T : Component
        {
            if (!LobbyServiceLocator.Inst.TryGetService(out T _))
                LobbyServiceLocator.Inst.RegisterMono<T>(null);
            callback?.Invoke();
        }

        public void Clone(string address, Action<GameObject> callback)
        {
            if (_instances.TryGetValue(address, out var existing) && existing != null)
            {
                callback?.Invoke(existing);
                return;
            }
            var handle = Addressables.LoadAssetAsync<GameObject>(address);
            handle.Completed += h =>
            {
                if (h.Status != AsyncOperationStatus.Succeeded || h.Result == null)
                {
                    Debug.LogError($"[LobbyCreate] {address} 載入失敗");
                    callback?.Invoke(null);
                    return;
                }
                if (!_instances.TryGetValue(address, out var go) || go == null)
                {
                    go = UnityEngine.Object.Instantiate(h.Result);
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
        public void OpenMainStory(Action onOpened) { onOpened?.Invoke(); }

        public void OpenCharacter(Action onOpened) { onOpened?.Invoke(); }

        public void OpenGacha(Action onOpened) { onOpened?.Invoke(); }

        /// <summary>從導流開商城：商城開好即結束等待</summary>
        public void OpenStore() => OpenStore(StoreTarget.None, true);

        /// <summary>isDelayStartWait：呼叫端已開等待，畫面開好後才結束等待</summary>
        public void OpenStore(StoreTarget target, bool isDelayStartWait = false)
        {
            LobbyEvent.Trigger(LobbyEventType.GoTo, LobbyTarget.Shop, target);
            if (isDelayStartWait)
            {
                WaitingEvent.Trigger(WaitingEventType.EndWaiting);
            }
        }

        /// <summary>獲得角色展示：ids 為 null 時只展示 characterId；畫面開好後呼叫 onDone</summary>
        public void OpenGetCharacter(int characterId, List<int> ids, Action onDone)
        {
            if (!LobbyServiceLocator.Inst.TryGetService(out CanvasGetCharacter canvas))
            {
                LobbyServiceLocator.Inst.RegisterMono<CanvasGetCharacter>(null);
                canvas = LobbyServiceLocator.Inst.GetService<CanvasGetCharacter>();
            }
            canvas.Open(ids ?? new List<int> { characterId });
            onDone?.Invoke();
        }
    }
}
