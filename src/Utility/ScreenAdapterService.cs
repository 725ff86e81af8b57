/*
 * Letterboxes the attached camera when the window is flagged as abnormal. The camera is narrowed
 * to a centred strip at the design aspect ratio, and a child camera clears the full screen to
 * black behind it. Apply runs on Awake and again whenever the screen metrics poll reports a
 * change. In a normal window, the camera gets the full viewport and the child camera is disabled.
 */
using UnityEngine;

namespace Utility
{
    [RequireComponent(typeof(Camera))]
    public class ScreenAdapterService : MonoBehaviour
    {
        private static readonly Rect FullRect = new Rect(0f, 0f, 1f, 1f);

        private Camera _camera;
        private Camera _clearCamera;

        private void Awake()
        {
            _camera = GetComponent<Camera>();
            Apply();
        }

        private void Update()
        {
            // 每幀檢查螢幕尺寸，有變化時重算。
            if (ScreenMetrics.Poll())
            {
                Apply();
            }
        }

        private void Apply()
        {
            if (_camera == null)
            {
                return;
            }

            if (!ScreenMetrics.IsAbnormalWindow)
            {
                _camera.rect = FullRect;
                if (_clearCamera != null)
                {
                    _clearCamera.enabled = false;
                }
                return;
            }

            // 攝影機只顯示中間符合設計比例的寬度（高度 100%），左右留黑邊。
            var design = ScreenMetrics.Design;
            var designAspect = design.x / design.y;
            var screenAspect = (float)Screen.width / Screen.height;
            // Example: a 16:9 design (about 1.78) on a 20:9 screen (about 2.22) gives a width of
            // 0.8, so the rect starts at x 0.1. Clamp01 caps the width at 1 when the screen is
            // narrower than the design.
            var width = Mathf.Clamp01(designAspect / screenAspect);
            _camera.rect = new Rect((1f - width) * 0.5f, 0f, width, 1f);

            // 黑邊區域由次相機清成純黑。
            EnsureClearCamera();
            _clearCamera.enabled = true;
        }

        /// <summary>
        /// 拆解時 Destroy 本物件可一併銷毀。
        /// </summary>
        private void EnsureClearCamera()
        {
            if (_clearCamera != null)
            {
                return;
            }

            var go = new GameObject("[LetterboxClearCamera]");
            go.transform.SetParent(transform, false);
            _clearCamera = go.AddComponent<Camera>();
            _clearCamera.clearFlags = CameraClearFlags.SolidColor;
            _clearCamera.backgroundColor = Color.black;
            // A culling mask of 0 draws no objects, so this camera only clears the screen to
            // black.
            _clearCamera.cullingMask = 0;
            _clearCamera.orthographic = true;
            // 比主相機低一層，先畫出純黑底板。
            _clearCamera.depth = _camera.depth - 1f;
            _clearCamera.rect = FullRect;
            _clearCamera.useOcclusionCulling = false;
            _clearCamera.allowHDR = false;
            _clearCamera.allowMSAA = false;
            // The camera is created disabled. Apply enables it only after narrowing the main
            // camera's rect.
            _clearCamera.enabled = false;
        }
    }
}
