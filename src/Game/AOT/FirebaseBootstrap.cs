/*
 * Wraps Firebase startup and the Crashlytics test triggers. Initialize is fire-and-forget, so
 * callers cannot await it and must poll IsReady instead. The two test methods do nothing in the
 * Prd environment and throw in every other environment.
 */
using System;
using Firebase;
using UnityEngine;

namespace Game.AOT
{
    /// <summary>
    /// Firebase 初始化：先 CheckAndFixDependenciesAsync，成功後才設 LogLevel（之前呼叫會拋 "Firebase app not yet initialized"）。
    /// </summary>
    public static class FirebaseBootstrap
    {
        /// <summary>
        /// Set to true only after the dependency check returns Available; it stays false on failure
        /// or exception.
        /// </summary>
        public static bool IsReady { get; private set; }

        /// <summary>
        /// 測試環境（非正式）才開放閃退 / 例外測試
        /// </summary>
        public static bool IsTestEnvironment() => Utility.StaticData.Inst.Environment != Utility.Environment.Prd;

        /// <summary>
        /// 測試閃退：Crashlytics 驗證用（裝置外為未攔截的例外）
        /// </summary>
        public static void ForceNativeCrash()
        {
            if (!IsTestEnvironment()) return;
            throw new Exception("[FirebaseBootstrap] ForceNativeCrash");
        }

        /// <summary>
        /// 測試例外：丟出例外
        /// </summary>
        public static void ThrowTestException()
        {
            if (!IsTestEnvironment()) return;
            throw new InvalidOperationException("[FirebaseBootstrap] Crashlytics test exception");
        }

        /// <summary>
        /// Declared async void, so callers cannot await it. The catch keeps failures from escaping
        /// as unobserved exceptions.
        /// </summary>
        public static async void Initialize()
        {
            try
            {
                var status = await FirebaseApp.CheckAndFixDependenciesAsync();
                // Any other status is logged as an error and leaves IsReady false.
                if (status == DependencyStatus.Available)
                {
                    FirebaseApp.LogLevel = LogLevel.Warning;
                    IsReady = true;
                    Debug.Log("[FirebaseBootstrap] Firebase 就緒");
                }
                else
                {
                    Debug.LogError("[FirebaseBootstrap] Firebase 相依性無法使用：" + status);
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("[FirebaseBootstrap] Firebase 初始化失敗：" + e.Message);
            }
        }
    }
}
