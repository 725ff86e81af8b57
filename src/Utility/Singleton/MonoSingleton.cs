/*
 * Per-type MonoBehaviour singleton with a separate static per closed T. Inst lazily creates a
 * persistent GameObject, and Awake claims Inst for an instance placed in a scene. OnDestroy clears
 * Inst only when the destroyed object is the current one. Unity's null check treats destroyed
 * objects as null, so Inst builds a fresh object after the old one is gone.
 */
using UnityEngine;

namespace Utility.Singleton
{
    /// <summary>
    /// MonoBehaviour 單例：第一次取 Inst 時建立自己的 GameObject（DontDestroyOnLoad，跨場景常駐）。
    /// 已掛在場景上的實例在 Awake 時登記為 Inst；重複的實例自行銷毀。
    /// </summary>
    public class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
    {
        private static T _inst;

        public static T Inst
        {
            get
            {
                if (_inst == null)
                {
                    var go = new GameObject(typeof(T).Name);
                    DontDestroyOnLoad(go);
                    _inst = go.AddComponent<T>();
                }
                return _inst;
            }
        }

        protected virtual void Awake()
        {
            if (_inst == null)
            {
                _inst = (T)this;
            }
            else if (_inst != this)
            {
                Destroy(gameObject);
            }
        }

        protected virtual void OnDestroy()
        {
            if (_inst == this)
            {
                _inst = null;
            }
        }
    }
}
