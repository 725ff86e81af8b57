/*
 * Drives an on-screen debug readout on two clocks: every fastUpdateInterval seconds it samples
 * ping, managed, native and graphics memory plus the Android process total, and every
 * slowUpdateInterval seconds it rescans loaded assets and scenes into cached text that each fast
 * refresh appends. Ping is a loop driven by PingEvent: Ping stamps the time and calls
 * ClientSend.SystemTime, each Notify records the elapsed milliseconds and sends again a second
 * later, and End stops the loop. Android JNI objects are made once in Start and disposed in
 * OnDestroy.
 */
using System;
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Cysharp.Threading.Tasks;
using System.Text;
using Utility;
using Utility.Event;
using System.Collections.Generic;

/// <summary>
/// Android 進階內存監控 HUD
/// 包含：Ping、Mono、Native、Graphics、Unity引擎記憶體、Scene內容與警告閾值
/// </summary>
public class MemoryAdvancedHUD : MonoBehaviour, IEventListener<PingEvent>
{
    [Header("更新頻率")]
    public float fastUpdateInterval = 0.5f; // ping 與即時記憶體
    public float slowUpdateInterval = 5f;   // 資源統計掃描
        
    [Header("UI Text 輸出")]
    public Text uiText;

    [Header("警告設定")]
    public bool enableWarning = true;
    public float warningThresholdMB = 1500f;
    public Color normalColor = Color.white;
    public Color warningColor = Color.red;
    [Tooltip("超過閾值會 SetActive(true)，可放紅色框/警告圖示")]
    public GameObject warningUI;

    private string ping = "";
    private DateTime dateTime;
    /// <summary>
    /// Gates StartPing, so after an End event the pending one-second resend in GetPing sends
    /// nothing and the loop stops.
    /// </summary>
    private bool isPing;

    // 計時與快取（避免每幀收集資料）
    private float fastTimer, slowTimer;
    /// <summary>
    /// Slow-scan text reused by every fast refresh until the next slow scan replaces it; empty for
    /// the first slowUpdateInterval seconds.
    /// </summary>
    private string cachedSlowSection = "";

    // GC 刪量計算快取
    private long lastMonoUsed;
    /// <summary>
    /// Change in managed heap between the last two fast samples, in KB; lastMonoUsed holds the
    /// previous sample, and a collection in between makes this negative. Example: 10,485,760 then
    /// 10,588,160 bytes gives 100 KB.
    /// </summary>
    private float lastGCDeltaKB;

    // StringBuilder 快取復用（避免 GC 分配）
    private StringBuilder cachedStringBuilder;
    private const int STRING_BUILDER_CAPACITY = 2048;

    // Android 原生 API 快取
    private AndroidJavaObject cachedActivityManager;
    /// <summary>
    /// Reused Debug.MemoryInfo that GetAppMemoryMB refills on each fast refresh; if either cached
    /// object is null, GetAppMemoryMB uses the Profiler fallback.
    /// </summary>
    private AndroidJavaObject cachedMemoryInfo;

    private void Start()
    {
        EventMGR.Subscribe(this);

        // 初始化 GC 快取基線
        lastMonoUsed = System.GC.GetTotalMemory(false);

        // 初始化 StringBuilder 快取
        cachedStringBuilder = new StringBuilder(STRING_BUILDER_CAPACITY);

        // 初始化 Android 原生 API 快取
        InitializeAndroidMemoryMonitor();
    }

    private void OnDestroy()
    {
        EventMGR.UnSubscribe(this);
        CleanupAndroidMemoryMonitor();
    }

    private void Update()
    {
        fastTimer += Time.unscaledDeltaTime;
        slowTimer += Time.unscaledDeltaTime;

        // 慢速掃描 Unity 資源
        if (slowTimer >= slowUpdateInterval)
        {
            // Resets to zero instead of subtracting the interval, so time past the threshold is
            // dropped and the real period runs slightly longer than slowUpdateInterval.
            slowTimer = 0f;
            cachedSlowSection = BuildSlowSection();
        }

        // 快速區更新
        if (fastTimer >= fastUpdateInterval)
        {
            fastTimer = 0f;

            string result =
                BuildFastSection() +
                cachedSlowSection;

            if (uiText != null)
                uiText.text = result;
        }
    }

    public void OnEventTrigger(PingEvent events)
    {
        switch(events.Type)
        {
            // 開始
            case PingEventType.Ping:

                isPing = true;

                StartPing();
                break;

            // 通知
            case PingEventType.Notify:

                // A Notify is treated as the reply to the latest request; latency is measured from
                // the dateTime stamped in StartPing.
                GetPing();

                break;

            // 結束
            case PingEventType.End:

                isPing = false;

                break;
        }
    }   

    
    private void StartPing()
    {
        if (!isPing)
            return;

        dateTime = DateTime.UtcNow;
        Utility.Singleton.Singleton<ClientSend>.Inst.SystemTime();

    }

    private async void GetPing()
    {
        // Example: a Notify arriving 85.6 ms after the stamp gives TotalMilliseconds 85.6,
        // formatted with F0 as "86".
        TimeSpan timeDiff = DateTime.UtcNow - dateTime;
        ping = string.Format("{0:F0}", timeDiff.TotalMilliseconds);
        // async void, so the one-second wait runs detached; StartPing re-checks isPing afterwards,
        // so an End received during the wait ends the loop.
        await UniTask.Delay(1000);
        StartPing();
    
    }

    #region Fast Sections

    private string BuildFastSection()
    {
        // 快速採樣
        long mono = System.GC.GetTotalMemory(false);      // 已用，不觸發 GC
        long monoDelta = mono - lastMonoUsed;             // 變化量
        lastMonoUsed = mono;

        lastGCDeltaKB = monoDelta / 1024f;

        long unity = Profiler.GetTotalAllocatedMemoryLong();
        long gfx = Profiler.GetAllocatedMemoryForGraphicsDriver();

        // 使用乘法比除法効率更高
        const float BYTES_TO_MB = 1.0f / (1024f * 1024f);
        float monoMB = mono * BYTES_TO_MB;
        float nativeMB = unity * BYTES_TO_MB;
        float gfxMB = gfx * BYTES_TO_MB;

        float totalAppMB = GetAppMemoryMB();

        // percent
        long sum = mono + unity + gfx;
        // Max(1, sum) keeps the division defined when every counter reads zero; the three shares
        // are fractions of this sum only, not of the app total.
        float invSum = 1f / Mathf.Max(1, sum);
        float monoPct = mono * invSum;
        float nativePct = unity * invSum;
        float gfxPct = gfx * invSum;
        
        HandleWarning(totalAppMB);
        
        // 使用快取的 StringBuilder（避免分配）
        cachedStringBuilder.Clear();
        cachedStringBuilder.AppendLine("=== PING (Fast) ===");
        // Shows the last measured latency in milliseconds, or an empty value before the first
        // Notify arrives.
        cachedStringBuilder.Append("Ping: ").Append(ping).AppendLine(" / s");
        cachedStringBuilder.AppendLine();
        cachedStringBuilder.AppendLine("=== Memory (Fast) ===");
        AppendMemoryLine(cachedStringBuilder, "Mono (C#): ", monoMB, monoPct);
        AppendMemoryLine(cachedStringBuilder, "Unity Native: ", nativeMB, nativePct);
        AppendMemoryLine(cachedStringBuilder, "Graphics: ", gfxMB, gfxPct);
        cachedStringBuilder.Append("<color=yellow>Total APP: ").Append(totalAppMB.ToString("F1")).AppendLine(" MB</color>");
        cachedStringBuilder.Append("GC Delta: ").Append(lastGCDeltaKB.ToString("F1")).Append(" KB / ").Append(fastUpdateInterval.ToString("F1")).AppendLine("s");
        cachedStringBuilder.AppendLine();

        return cachedStringBuilder.ToString();
    }

    private void AppendMemoryLine(StringBuilder sb, string label, float mb, float percent)
    {
        // Example: mb 512.34 and percent 0.4567 give "512.3 MB  (46%)".
        sb.Append(label).Append(mb.ToString("F1")).Append(" MB  (").Append((percent * 100f).ToString("F0")).AppendLine("%)");
    }


    // 警告
    private void HandleWarning(float appMB)
    {
        // Flag and threshold are read on each call, so toggling enableWarning in the Inspector
        // restores the normal colour on the next refresh.
        bool isWarning = enableWarning && appMB >= warningThresholdMB;

        if (uiText != null)
            uiText.color = isWarning ? warningColor : normalColor;

        // 僅在狀態改變時更新 UI
        if (warningUI != null && warningUI.activeSelf != isWarning)
            warningUI.SetActive(isWarning);
    }


    #endregion
    #region Android API 快取管理

    private void InitializeAndroidMemoryMonitor()
    {
        try
        {
            using (var unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (var currentActivity = unityClass.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    cachedActivityManager = currentActivity.Call<AndroidJavaObject>("getSystemService", "activity");
                    cachedMemoryInfo = new AndroidJavaObject("android.os.Debug$MemoryInfo");
                }
            }
        }
        catch (Exception e)
        {
            // A failure here leaves at least the MemoryInfo field null, so GetAppMemoryMB falls
            // back to the Profiler.
            Debug.LogWarning($"[MemoryHUD] Failed to initialize Android memory monitor: {e.Message}");
        }
    }

    private void CleanupAndroidMemoryMonitor()
    {
        cachedActivityManager?.Dispose();
        cachedMemoryInfo?.Dispose();
        cachedActivityManager = null;
        cachedMemoryInfo = null;
    }

    #endregion

    #region Android 暫存堆

    private float GetAppMemoryMB()
    {
        float appMB;

        // 使用快取的 AndroidJavaObject（避免重複 JNI 創建）
        if (cachedActivityManager != null && cachedMemoryInfo != null)
        {
            try
            {
                // getMemoryInfo fills the passed MemoryInfo in place with this process's figures;
                // getTotalPss then reads its total proportional set size in KB.
                using (var debug = new AndroidJavaClass("android.os.Debug"))
                    debug.CallStatic("getMemoryInfo", cachedMemoryInfo);
                long totalPssKB = cachedMemoryInfo.Call<int>("getTotalPss"); // 真實 RAM 占用
                // Example: 1,572,864 KB of PSS gives 1536 MB, above the default 1500 MB warning
                // threshold.
                appMB = totalPssKB / 1024f;
            }
            catch
            {
                // 降級使用 Profiler
                appMB = Profiler.GetTotalAllocatedMemoryLong() / (1024f * 1024f);
            }
        }
        else
        {
            // 降級使用 Profiler
            appMB = Profiler.GetTotalAllocatedMemoryLong() / (1024f * 1024f);
        }
        
        return appMB;
    }
    #endregion

    #region Slow Sections

    private string BuildSlowSection()
    {
        // 使用專用 StringBuilder 避免快取衝突
        StringBuilder sb = new StringBuilder(1024);
        sb.AppendLine("=== Memory (Slow Scan) ===");

        AppendAddressables(sb);
        AppendAssetSummaryOptimized<Texture>(sb, "Textures");
        AppendAssetSummaryOptimized<AudioClip>(sb, "AudioClips");
        AppendAssetSummaryOptimized<Mesh>(sb, "Meshes");
        AppendSpineOptimized(sb);
        AppendSceneBreakdownOptimized(sb);

        sb.AppendLine();

        return sb.ToString();
    }

    private void AppendAddressables(StringBuilder sb)
    {
        int handleCnt; long addrBytes;
        // Also prunes invalid or unfinished handles from the helper's list as a side effect.
        AddressablesMonitorHelper.GetLoadedAddressablesSummary(out handleCnt, out addrBytes);

        sb.AppendLine("[Addressables]");
        sb.Append("Loaded Handles: ").AppendLine(handleCnt.ToString());
        sb.Append("Estimated Memory: ").Append((addrBytes * (1f / (1024f * 1024f))).ToString("F1")).AppendLine(" MB");
        sb.AppendLine();
    }

    private void AppendAssetSummaryOptimized<T>(StringBuilder sb, string label) where T : UnityEngine.Object
    {
        T[] assets = Resources.FindObjectsOfTypeAll<T>();
        long totalSampleBytes = 0;

        int assetCount = assets.Length;
        // 限制排樣數，降低 GetRuntimeMemorySizeLong 的開銷
        int sampleCount = Mathf.Min(assetCount, 200);

        // Only the first 200 objects are measured; above that count the average sample size is
        // scaled to the full count. Example: 500 textures whose first 200 total 400 MB report 1000
        // MB.
        for (int i = 0; i < sampleCount; i++)
        {
            // Destroyed entries fail Unity's overloaded null check and are skipped, yet still
            // count toward assetCount.
            if (assets[i] != null)
                totalSampleBytes += Profiler.GetRuntimeMemorySizeLong(assets[i]);
        }

        // 依取樣比例估算全體
        if (assetCount > 200)
            totalSampleBytes = (long)((sampleCount > 0 ? (float)totalSampleBytes / sampleCount : 0) * assetCount);

        sb.Append("[").Append(label).AppendLine("]");
        sb.Append("Count: ").Append(assetCount).Append(", Memory: ").Append((totalSampleBytes * (1f / (1024f * 1024f))).ToString("F1")).AppendLine(" MB");
        sb.AppendLine();
    }

    private void AppendSpineOptimized(StringBuilder sb)
    {
        var spineAssets = Resources.FindObjectsOfTypeAll<Spine.Unity.SkeletonDataAsset>();
        long totalBytes = 0;

        foreach (var a in spineAssets)
            if (a != null)
                totalBytes += Profiler.GetRuntimeMemorySizeLong(a);

        sb.AppendLine("[Spine SkeletonDataAsset]");
        sb.Append("Count: ").Append(spineAssets.Length).Append(", Memory: ").Append((totalBytes * (1f / (1024f * 1024f))).ToString("F1")).AppendLine(" MB");
        sb.AppendLine();
    }

    private void AppendSceneBreakdownOptimized(StringBuilder sb)
    {
        sb.AppendLine("[Scenes]");
        // sceneCount includes scenes still loading, hence the isLoaded filter, since
        // GetRootGameObjects needs a loaded scene.
        int sceneCount = SceneManager.sceneCount;
        List<GameObject> rootList = new List<GameObject>(32);

        for (int s = 0; s < sceneCount; s++)
        {
            var scene = SceneManager.GetSceneAt(s);
            if (!scene.isLoaded) continue;

            rootList.Clear();
            scene.GetRootGameObjects(rootList);

            int rootCount = rootList.Count;
            int totalComp = 0;
            // 限制採樣避免掃描過多物件
            int sampleRoots = Mathf.Min(rootCount, 50);

            // Only the first 50 roots are walked; with more, the per-root average is scaled to all
            // roots. Example: 120 roots whose first 50 hold 2,000 components report 4,800.
            for (int i = 0; i < sampleRoots; i++)
            {
                if (rootList[i] != null)
                {
                    var comps = rootList[i].GetComponentsInChildren<Component>(true);
                    totalComp += comps.Length;
                }
            }

            // 依採樣結果推估全體
            if (rootCount > 50)
                totalComp = (int)((sampleRoots > 0 ? (float)totalComp / sampleRoots : 0) * rootCount);

            // GO is the root object count only; Comp carries ≈ because it may be extrapolated.
            sb.Append(scene.name).Append(": GO=").Append(rootCount).Append(", Comp≈").Append(totalComp).AppendLine();
        }

        sb.AppendLine();
    }

    #endregion
}

public static class AddressablesMonitorHelper
{
    private static readonly List<UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle> handles =
    new List<UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle>(64);

    // Manually register a handle to include in the summary (optional)
    public static void Register(UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle h)
    {
        // Invalid handles and duplicates are ignored, so registering the same handle twice still
        // counts once.
        if (h.IsValid() && !handles.Contains(h)) handles.Add(h);
    }

    // Unregister a handle to exclude from the summary (optional)
    public static void Unregister(UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle h)
    {
        handles.Remove(h);
    }

    // Return: number of currently valid handles, estimated memory sum; also maintain the "registered handles" list (ensure no expired handles remain)
    public static void GetLoadedAddressablesSummary(out int count, out long bytes)
    {
        count = 0;
        bytes = 0;

        // Clean up expired or invalid handles (iterate from end to safely remove)
        for (int i = handles.Count - 1; i >= 0; i--)
        {
            var h = handles[i];
            // Handles still loading are removed as well, so a handle registered before it
            // completes must be registered again to be counted.
            if (!h.IsValid() || !h.IsDone)
            {
                handles.RemoveAt(i);
                continue;
            }

            count++;
            // Only results that are a UnityEngine.Object add bytes; other results still count as
            // handles but add no memory.
            var res = h.Result as UnityEngine.Object;
            if (res != null)
                bytes += UnityEngine.Profiling.Profiler.GetRuntimeMemorySizeLong(res);
        }
    }

    // For debugging assistance: clear registered handle list
    public static void Clear() => handles.Clear();
}
