/*
 * Generic base for persistent service registries; each derived locator is a MonoSingleton holding
 * one object per registration type. Both register methods end in Add. Add releases an old,
 * different instance under the same type and initialises IInitializable services on every
 * registration. Lookups skip Unity objects that have been destroyed. When the exact type is not a
 * key, a lookup falls back to any registered service assignable to the requested type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Utility.Singleton;
using Object = UnityEngine.Object;

namespace Utility.ServiceLocator
{
    /// <summary>
    /// 服務定位器共用實作：以型別為 key 保存服務。
    /// Register / RegisterMono 傳入 null 時自行建立服務，登記後呼叫 IInitializable.Initialize；
    /// Unregister 或定位器銷毀時呼叫 IDestroyable.OnDestroyEvent。
    /// </summary>
    public abstract class ServiceLocatorBase<TSelf> : MonoSingleton<TSelf> where TSelf : ServiceLocatorBase<TSelf>
    {
        private readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        /// <summary>
        /// 登記一般服務；instance 為 null 時以無參數建構子建立。
        /// </summary>
        public void Register<T>(T instance) where T : class
        {
            if (instance == null)
            {
                // Activator.CreateInstance<T> needs a public parameterless constructor and throws
                // without one.
                instance = Activator.CreateInstance<T>();
            }
            Add(typeof(T), instance);
        }

        /// <summary>
        /// 登記 MonoBehaviour 服務；instance 為 null 時，Addressables 有同名畫面（typeof(T).Name）就實例化它，
        /// 否則掛到新的 GameObject 上。
        /// </summary>
        public void RegisterMono<T>(T instance) where T : Component
        {
            if (instance == null)
            {
                var name = typeof(T).Name;
                GameObject go;
                // The Addressables prefab is tried first; if the prefab lacks T, T is added so the
                // instance still carries the component.
                var prefab = AssetLoader.Load("Addressables", name, typeof(GameObject)) as GameObject;
                if (prefab != null)
                {
                    go = Object.Instantiate(prefab);
                    go.name = name;
                    instance = go.GetComponent<T>();
                    if (instance == null)
                    {
                        instance = go.AddComponent<T>();
                    }
                }
                else
                {
                    go = new GameObject(name);
                    instance = go.AddComponent<T>();
                }
                // Only objects created here are marked DontDestroyOnLoad; an instance passed in
                // keeps its own scene lifetime.
                DontDestroyOnLoad(go);
            }
            Add(typeof(T), instance);
        }

        public T GetService<T>()
        {
            if (TryGetService(out T service))
            {
                return service;
            }
            // After logging it returns default, so for reference types callers still receive null
            // and must check it.
            Debug.LogError($"Bean {typeof(T).Name} 尚未註冊");
            return default;
        }

        public bool TryGetService<T>(out T service)
        {
            // An exact-type match wins; a destroyed Unity object under that key falls through to
            // the scan below.
            if (_services.TryGetValue(typeof(T), out var obj) && IsAlive(obj))
            {
                service = (T)obj;
                return true;
            }
            // 以基底型別/介面查詢時找第一個相容的服務
            foreach (var item in _services.Values)
            {
                // Dictionary enumeration order is unspecified, so with several compatible services
                // the one returned is not fixed.
                if (item is T found && IsAlive(item))
                {
                    service = found;
                    return true;
                }
            }
            service = default;
            return false;
        }

        /// <summary>
        /// 移除服務：呼叫 OnDestroyEvent，MonoBehaviour 服務連同 GameObject 銷毀。
        /// </summary>
        public void Unregister<T>()
        {
            // Only the exact type key is looked up and removed; a service registered under another
            // type stays even if it is compatible.
            if (_services.TryGetValue(typeof(T), out var obj))
            {
                _services.Remove(typeof(T));
                Release(obj);
            }
        }

        private void Add(Type type, object instance)
        {
            // ReferenceEquals stops an instance that is registered again under the same type from
            // being released.
            if (_services.TryGetValue(type, out var old) && !ReferenceEquals(old, instance))
            {
                Release(old);
            }
            _services[type] = instance;
            if (instance is IInitializable initializable)
            {
                initializable.Initialize(new InitializeArgs());
            }
        }

        private static void Release(object obj)
        {
            if (obj is IDestroyable destroyable)
            {
                destroyable.OnDestroyEvent();
            }
            // component != null uses Unity's equality and so skips destroyed components;
            // destroying the GameObject removes its sibling components as well.
            if (obj is Component component && component != null)
            {
                Destroy(component.gameObject);
            }
        }

        private static bool IsAlive(object obj)
        {
            // 已銷毀的 UnityEngine.Object 視為不存在
            return obj is Object unityObject ? unityObject != null : obj != null;
        }

        protected override void OnDestroy()
        {
            // Only OnDestroyEvent runs here; this loop does not destroy the GameObjects of Mono
            // services.
            foreach (var item in _services.Values)
            {
                if (item is IDestroyable destroyable)
                {
                    destroyable.OnDestroyEvent();
                }
            }
            _services.Clear();
            base.OnDestroy();
        }
    }
}
