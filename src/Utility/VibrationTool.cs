/*
 * Wraps Android's vibrator service through Unity's Java bridge. Init looks up the service and the
 * VibrationEffect class once. VibrateAndroid then runs a plain vibration in milliseconds when the
 * service was found, logging a warning instead of throwing if the call fails.
 */
using System;
using UnityEngine;

namespace Utility
{
    /// <summary>
    /// Android 硬體震動：Init 取得 Vibrator 與 VibrationEffect（API 26+）；非 Android 時兩者為 null。
    /// </summary>
    public static class VibrationTool
    {
        public static AndroidJavaObject vibrator;
        public static AndroidJavaClass vibrationEffect;
        private static bool _isInit;

        public static void Init()
        {
            if (_isInit) return;
            // Set before the lookup, so a failed Init is not retried.
            _isInit = true;
            try
            {
                using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                    vibrator = activity.Call<AndroidJavaObject>("getSystemService", "vibrator");
                }
                vibrationEffect = new AndroidJavaClass("android.os.VibrationEffect");
            }
            catch (Exception)
            {
                // 非 Android 或舊版系統：沒有 VibrationEffect 時改用 VibrateAndroid
                if (vibrator == null) vibrationEffect = null;
            }
        }

        public static void VibrateAndroid(long ms)
        {
            // Returns quietly when Init was not called or found no service.
            if (vibrator == null) return;
            try
            {
                vibrator.Call("vibrate", ms);
            }
            catch (Exception e)
            {
                Debug.LogWarning("[VibrationTool] " + e.Message);
            }
        }
    }
}
