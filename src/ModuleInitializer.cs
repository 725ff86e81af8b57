/*
 * Runs once after the first scene loads through RuntimeInitializeOnLoadMethod and creates one
 * BaseServiceInitializer object; the static flag blocks a second run.
 */
using BaseService;
using UnityEngine;

/// <summary>
/// 遊戲起點：首次啟動時在場景根節點建立 BaseServiceInitializer，由它的 Awake 啟動基礎服務。
/// </summary>
public static class ModuleInitializer
{
    private static bool _initialized;

    [RuntimeInitializeOnLoadMethod]
    private static void Initialize()
    {
        if (_initialized) return;
        _initialized = true;
        new GameObject(nameof(BaseServiceInitializer)).AddComponent<BaseServiceInitializer>();
    }
}
