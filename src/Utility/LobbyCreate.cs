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

        public void CloneSocietiesShop(Action callback)
        {
            Clone("CanvasSocietiesShop", go => { if (go != null) callback?.Invoke(); });
        }

        /// <summary>社團說明 tooltip：LobbyMGR 已登記的畫面（未登記時登記一個），再回呼</summary>
        public void CloneSocietiesTip(Action callback)
        {
            if (!LobbyServiceLocator.Inst.TryGetService(out Lobby.CanvasSocietiesTip _))
                LobbyServiceLocator.Inst.RegisterMono<Lobby.CanvasSocietiesTip>(null);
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
        /// <summary>isDelayStartWait：呼叫端已開等待，畫面開好後才結束等待</summary>
        public void OpenStore(StoreTarget target, bool isDelayStartWait = false)
        {
            LobbyEvent.Trigger(LobbyEventType.GoTo, LobbyTarget.Shop, target);
            if (isDelayStartWait)
            {
                WaitingEvent.Trigger(WaitingEventType.EndWaiting);
            }
        }
    }
}
