/*
 * Runs a garbage collection at most once per frame, and only on request. Initialize creates one
 * persistent runner object. Request only raises a static flag, and the runner's LateUpdate clears
 * it and collects, so several requests in the same frame lead to one GC.Collect.
 */
using UnityEngine;

namespace Utility
{
    /// <summary>
    /// 事件驅動的 GC：Request 後於下一個影格結束前執行一次 GC.Collect（同影格多次請求只跑一次）。
    /// </summary>
    public class GarbageCollectionRunner : MonoBehaviour
    {
        /// <summary>
        /// Set once by Initialize; a second Initialize call returns early, so only one runner
        /// exists while this reference is alive.
        /// </summary>
        private static GarbageCollectionRunner _instance;
        /// <summary>
        /// Stays raised until a runner's LateUpdate sees it, so a Request made before Initialize
        /// waits for the first frame after the runner exists.
        /// </summary>
        private static bool _requested;

        public static void Initialize()
        {
            if (_instance != null) return;
            var go = new GameObject("[GarbageCollectionRunner]");
            _instance = go.AddComponent<GarbageCollectionRunner>();
            // Keeps the runner alive across scene loads, so requests are still served after the
            // scene changes.
            DontDestroyOnLoad(go);
        }

        public static void Request()
        {
            _requested = true;
        }

        private void LateUpdate()
        {
            if (!_requested) return;
            // The flag is cleared before collecting, so a Request made during a later frame starts
            // a new collection.
            _requested = false;
            System.GC.Collect();
        }
    }
}
