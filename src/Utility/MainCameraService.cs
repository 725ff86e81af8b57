/*
 * On Awake, binds the Canvas on this object to the main camera and makes its CanvasScaler scale
 * with screen size. Both components must already be on the same object. The reference resolution
 * is picked once here and is not updated afterwards.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Utility
{
    /// <summary>
    /// UI設定為ScreenSpace - Camera，指定主攝影機並設定畫面縮放
    /// </summary>
    public class MainCameraService : MonoBehaviour
    {
        private Canvas _canvas;
        private CanvasScaler _canvasScaler;
        public bool isDefault;

        /// <summary>
        /// 初始化
        /// </summary>
        private void Awake()
        {
            _canvas = GetComponent<Canvas>();
            _canvas.worldCamera = Camera.main;

            _canvasScaler = GetComponent<CanvasScaler>();
            _canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            _canvasScaler.screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
            if (isDefault)
            {
                _canvasScaler.referenceResolution = ScreenMetrics.Design;
            }
            else if (ScreenMetrics.UseTabletLayoutPath && Singleton.Singleton<StaticData>.Inst.IsTablet() &&
                     !ScreenMetrics.IsAbnormalWindow)
            {
                // With the reference set to the actual screen size, both scale ratios are 1, so
                // the tablet layout renders at native pixel size instead of being scaled from the
                // design resolution.
                _canvasScaler.referenceResolution = new Vector2(Screen.width, Screen.height);
            }
            else
            {
                _canvasScaler.referenceResolution = ScreenMetrics.Design;
            }
            _canvasScaler.matchWidthOrHeight = 0.5f;
        }
    }
}
