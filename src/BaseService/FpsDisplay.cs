/*
 * Shows a debug overlay of frame rate, frame time, Android thermal status and app memory,
 * refreshed every half second. AutoCreate runs before the first scene loads and calls Spawn, which
 * makes one persistent GameObject only outside production (the editor always passes), only when
 * the saved switch is on and only if no instance exists. SetEnabled stores the switch in
 * PlayerPrefs, then spawns or destroys that instance through the shared static _instance. Update
 * gathers frames and takes a sample at each interval, and OnGUI only reads and draws the sampled
 * values.
 */
using UnityEngine;

namespace BaseService
{
    /// <summary>
    /// 流暢度疊字：
    /// FPS（綠/黃/紅）+ 幀時間 + 手機熱狀態 + App 的 RAM；
    /// 建在一個常駐物件上（DontDestroyOnLoad 跨場景持續顯示）。
    /// 開關狀態寫入 PlayerPrefs，下次啟動沿用；非編輯器的 prod 環境不建立。
    /// </summary>
    public class FpsDisplay : MonoBehaviour
    {
        /// <summary>
        /// Averaging window in unscaled seconds; it also sets how often the thermal and memory
        /// calls run.
        /// </summary>
        const float UPDATE_INTERVAL = 0.5f;

        /// <summary>
        /// Time and frame count since the last sample; both reset to zero when a sample is taken.
        /// </summary>
        float _accumTime;
        int _frames;
        float _fps;
        float _ms;
        float _gcHeapMB;
        float _appPssMB;

        GUIStyle _style;
        Rect _rect;

        // 開關狀態記憶：下次啟動沿用上次狀態
        const string PREFS_ENABLED = "QA_FpsDisplayEnabled";

        /// <summary>
        /// Fetched once in Awake; stays null if that lookup throws, which makes UpdateThermalStatus
        /// do nothing.
        /// </summary>
        AndroidJavaObject _powerManager;
        static FpsDisplay _instance;
        /// <summary>
        /// -1 means unknown and is shown as N/A.
        /// </summary>
        int _thermalStatus = -1;

        [UnityEngine.RuntimeInitializeOnLoadMethodAttribute(UnityEngine.RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void AutoCreate()
        {
            Spawn();
        }

        /// <summary>
        /// A key that was never written reads as 0, so the overlay stays off until
        /// SetEnabled(true).
        /// </summary>
        public static bool IsEnabled => PlayerPrefs.GetInt(PREFS_ENABLED, 0) == 1;

        /// <summary>
        /// 開關顯示並記住狀態
        /// </summary>
        public static void SetEnabled(bool enabled)
        {
            PlayerPrefs.SetInt(PREFS_ENABLED, enabled ? 1 : 0);
            // Writes the switch to storage now, not only at normal shutdown.
            PlayerPrefs.Save();
            if (enabled)
            {
                Spawn();
            }
            else if (_instance != null)
            {
                Destroy(_instance.gameObject);
                // Destroy takes effect later in the frame; clearing _instance now lets a Spawn in
                // the same frame build a new object instead of returning early.
                _instance = null;
            }
        }

        /// <summary>
        /// 建立；已存在則略過。
        /// </summary>
        public static void Spawn()
        {
            if (!Application.isEditor && Utility.Singleton.Singleton<Utility.StaticData>.Inst.Environment == Utility.Environment.Prd) return;
            if (!IsEnabled) return;
            if (_instance != null) return;
            var go = new GameObject("[FpsDisplay]");
            _instance = go.AddComponent<FpsDisplay>();
            DontDestroyOnLoad(go);
        }

        void Awake()
        {
            try
            {
                using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                using (var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    _powerManager = activity.Call<AndroidJavaObject>("getSystemService", "power");
                }
            }
            catch (System.Exception e)
            {
                Debug.LogWarning("[FpsDisplay] 取 PowerManager 失敗，熱狀態不顯示：" + e.Message);
            }
        }

        void OnDestroy()
        {
            _powerManager?.Dispose();
        }

        void Update()
        {
            _accumTime += Time.unscaledDeltaTime;
            _frames++;
            if (_accumTime >= UPDATE_INTERVAL)
            {
                // Example: 30 frames in 0.5 s give 60 FPS and 16.7 ms; time can overshoot the
                // window, so 31 frames in 0.51 s give 60.8 FPS and 16.5 ms.
                _fps = _frames / _accumTime;
                _ms = 1000f * _accumTime / _frames;
                _accumTime = 0f;
                _frames = 0;
                UpdateThermalStatus();
                // 1048576 bytes make one MB.
                _gcHeapMB = UnityEngine.Profiling.Profiler.GetMonoUsedSizeLong() / 1048576f;
                _appPssMB = ReadAppMemoryMB();
            }
        }

        float ReadAppMemoryMB()
        {
            try
            {
                using (var debug = new AndroidJavaClass("android.os.Debug"))
                using (var memoryInfo = new AndroidJavaObject("android.os.Debug$MemoryInfo"))
                {
                    debug.CallStatic("getMemoryInfo", memoryInfo);
                    // getTotalPss reports kilobytes, so dividing by 1024 gives MB.
                    return memoryInfo.Call<int>("getTotalPss") / 1024f;
                }
            }
            catch
            {
                // If the Android call throws, Unity's total allocated memory is shown instead,
                // which measures something other than PSS.
                return UnityEngine.Profiling.Profiler.GetTotalAllocatedMemoryLong() / 1048576f;
            }
        }

        void UpdateThermalStatus()
        {
            if (_powerManager == null) return;
            try
            {
                _thermalStatus = _powerManager.Call<int>("getCurrentThermalStatus");
            }
            catch
            {
                // A failed read resets to -1, so the label shows N/A rather than a stale level.
                _thermalStatus = -1;
            }
        }

        /// <summary>
        /// Names for Android PowerManager thermal status codes 0 to 6; any other value, including
        /// -1, gives N/A.
        /// </summary>
        static string ThermalLabel(int status)
        {
            switch (status)
            {
                case 0: return "NONE";
                case 1: return "LIGHT";
                case 2: return "MODERATE";
                case 3: return "SEVERE";
                case 4: return "CRITICAL";
                case 5: return "EMERGENCY";
                case 6: return "SHUTDOWN";
                default: return "N/A";
            }
        }

        void OnGUI()
        {
            if (_style == null)
            {
                // Font scales with screen height but never below 16: 1080 px gives 1080/85 = 12,
                // raised to 16; 2400 px gives 28.
                int fontSize = Mathf.Max(16, Screen.height / 85);
                _style = new GUIStyle
                {
                    fontSize = fontSize,
                    fontStyle = FontStyle.Bold,
                    alignment = TextAnchor.UpperCenter,
                    wordWrap = true
                };
                // safeArea is measured from the bottom, so the gap above its top edge is the top
                // inset: height 2400 with safe area y 0 and height 2300 gives 100 px; the rect is
                // tall enough for two lines.
                float topInset = Screen.height - (Screen.safeArea.y + Screen.safeArea.height);
                _rect = new Rect(0f, topInset + 12f, Screen.width, (fontSize + 6f) * 2f);
            }

            // Green at 50 FPS or more, yellow from 30, red below.
            _style.normal.textColor = _fps >= 50f ? Color.green : _fps >= 30f ? Color.yellow : Color.red;

            // A black copy offset by 1.5 px is drawn first, so it sits under the coloured text as
            // a drop shadow.
            var shadowRect = _rect;
            shadowRect.x += 1.5f;
            shadowRect.y += 1.5f;
            var shadowStyle = new GUIStyle(_style);
            shadowStyle.normal.textColor = Color.black;

            string text = string.Format("{0:0.} FPS  {1:0.0} ms  {2}\nRAM {3:0} MB  (GC {4:0.0} MB)",
                _fps, _ms, ThermalLabel(_thermalStatus), _appPssMB, _gcHeapMB);
            GUI.Label(shadowRect, text, shadowStyle);
            GUI.Label(_rect, text, _style);
        }
    }
}
