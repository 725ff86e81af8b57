/*
 * Creates shared screens on demand. Some screens are only registered by type with
 * BaseServiceLocator. Others are loaded from Addressables by key, instantiated once, kept across
 * scene loads, and remembered in a field through get/set delegates. onCloned runs once the screen
 * exists, or at once if it already did; for loaded screens, a failed load skips the callback.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Utility.Singleton;
using Object = UnityEngine.Object;

namespace Utility
{
    /// <summary>
    /// 共用畫面建立：第一次 Clone 時載入畫面（之後沿用），建立好再呼叫 onCloned
    /// </summary>
    public class BaseCreate : Singleton<BaseCreate>
    {
        private GameObject _fastTip;
        private GameObject _characterLevelUp;

        public void CloneFightMatchCharacter(Action onCloned) => Register<CanvasFightMatchCharacter>(onCloned);

        public void CloneFastTip(Action onCloned)
        {
            Clone("CanvasFastTip", () => _fastTip, go => _fastTip = go, onCloned).Forget();
        }

        public void CloneCharacterLevelUp(Action onCloned)
        {
            Clone("CanvasCharacterLevelUp", () => _characterLevelUp, go => _characterLevelUp = go, onCloned).Forget();
        }

        public void CloneGuide(Action onCloned) => Register<CanvasGuide>(onCloned);
        public void CloneRankingGuide(Action onCloned) => Register<CanvasRankingGuide>(onCloned);
        public void CloneEsterGuide(Action onCloned) => Register<CanvasEsterGuide>(onCloned);

        /// <summary>畫面未登記時登記到 BaseServiceLocator（依型別名載入畫面），再回呼</summary>
        private static void Register<T>(Action onCloned) where T : Component
        {
            // Registers only when no service of type T is found, so a repeated call skips
            // registration and just invokes the callback.
            if (!BaseServiceLocator.Inst.TryGetService(out T _))
                BaseServiceLocator.Inst.RegisterMono<T>(null);
            onCloned?.Invoke();
        }

        private static async UniTaskVoid Clone(string key, Func<GameObject> get, Action<GameObject> set, Action onCloned)
        {
            if (get() == null)
            {
                var result = await AddressablesManager.LoadAssetAsync<GameObject>(key);
                if (!result.Succeeded)
                {
                    return;
                }
                // Checked again after the await because another Clone for the same key may have
                // filled the field in the meantime; without this check the prefab would be
                // instantiated twice.
                if (get() == null)
                {
                    var go = Object.Instantiate(result.Value);
                    go.name = key;
                    Object.DontDestroyOnLoad(go);
                    set(go);
                }
            }
            onCloned?.Invoke();
        }
    }
}
