/*
 * Subscribes once to Unity's low-memory callback, then logs a warning and asks
 * GarbageCollectionRunner for a collection each time the system reports memory pressure; repeat
 * Initialize calls do nothing.
 */
using UnityEngine;

namespace Utility
{
    /// <summary>
    /// 記憶體管理：系統低記憶體時要求回收。
    /// </summary>
    public static class LobbyMemoryManager
    {
        private static bool _initialized;

        public static void Initialize()
        {
            if (_initialized) return;
            _initialized = true;
            Application.lowMemory += OnLowMemory;
        }

        private static void OnLowMemory()
        {
            Debug.LogWarning("[LobbyMemoryManager] 低記憶體，要求 GC");
            GarbageCollectionRunner.Request();
        }
    }
}
