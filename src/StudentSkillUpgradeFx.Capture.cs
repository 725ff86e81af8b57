/*
 * Builds the offscreen setup used to render one card into a RenderTexture. The card prefab is
 * cloned under an inactive world-space canvas at CAPTURE_POSITION and its sprites are set. The
 * visible part of its frame is then measured in canvas space. An orthographic camera is centered
 * on that area and sized to enclose the whole card. The caller receives the inactive root together
 * with the camera and the measured sizes, and decides when to activate it and render.
 */
using UnityEngine;

public sealed partial class StudentSkillUpgradeFx
{
    /// <summary>
    /// 在畫面外（CAPTURE_POSITION）建一個 World Space 畫布，放入依格子圖示填好的卡片，
    /// 再掛一台只手動 Render 的正交相機，取景為以卡框可見區中心為準、蓋住整張卡的正方形。
    /// 回傳的 root 尚未啟用；卡框高度為 0 時回傳 null。
    /// </summary>
    private static GameObject CreateCaptureRoot(GameObject prefab, Sprite hint, Sprite icon, Sprite bk, RenderTexture target,
                                                out Camera captureCamera, out float viewSize, out float frameHeight, out Vector2 visibleSize)
    {
        captureCamera = null;
        viewSize = 0f;
        frameHeight = 0f;
        visibleSize = Vector2.zero;

        var root = new GameObject(CAPTURE_ROOT_NAME, typeof(RectTransform));
        // The root stays inactive until the caller activates it, so the canvas and the card are
        // not drawn meanwhile.
        root.SetActive(false);
        var space = (RectTransform)root.transform;
        space.position = CAPTURE_POSITION;
        var canvas = root.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.WorldSpace;

        // Passing false keeps the prefab's local layout instead of its world position. The
        // centered anchors and pivot place the card at the canvas origin.
        var card = (RectTransform)Object.Instantiate(prefab, space, false).transform;
        card.anchorMin = CENTER;
        card.anchorMax = CENTER;
        card.pivot = CENTER;
        card.anchoredPosition = Vector2.zero;
        // 提示與底圖沒有就隱藏；圖示沒有時保留預制體原圖
        SetCardSprite(card, CELL_HINT, hint, true);
        SetCardSprite(card, CELL_ICON, icon, false);
        SetCardSprite(card, CELL_BK, bk, true);

        // 沒有卡框節點時以整張卡為框
        var frame = card.Find(CELL_FRAME) as RectTransform ?? card;
        Rect frameRect = GetRectIn(frame, space);
        // A frame with no height leaves nothing to frame, so the root is destroyed and every out
        // value keeps the zeroed default set above.
        if (frameRect.height <= 0f)
        {
            Object.Destroy(root);
            return null;
        }

        // 卡框圖的上緣是留白，可見區由 FRAME_VISIBLE_UV 切出
        var visible = new Rect(frameRect.x + frameRect.width * FRAME_VISIBLE_UV.x,
                               frameRect.y + frameRect.height * FRAME_VISIBLE_UV.y,
                               frameRect.width * FRAME_VISIBLE_UV.width,
                               frameRect.height * FRAME_VISIBLE_UV.height);
        Vector2 origin = visible.center;
        // Both rects are offset to the visible center. The inner GetExtent, starting from 0,
        // measures the frame, and its result seeds the outer call over the whole card. The final
        // extent becomes orthographicSize, which is half the view height.
        float extent = GetExtent(Offset(GetRectIn(card, space), origin), GetExtent(Offset(frameRect, origin), 0f));

        var cameraObject = new GameObject(CAPTURE_CAMERA_NAME);
        cameraObject.transform.SetParent(space, false);
        // The camera sits at the visible center, CAPTURE_CAMERA_DISTANCE in front of the canvas
        // plane. With the far clip at twice that distance, the canvas lies inside the clipping
        // range.
        cameraObject.transform.localPosition = new Vector3(origin.x, origin.y, -CAPTURE_CAMERA_DISTANCE);
        captureCamera = cameraObject.AddComponent<Camera>();
        // A disabled camera draws nothing on its own and renders only when Render is called on it.
        captureCamera.enabled = false;
        captureCamera.orthographic = true;
        captureCamera.orthographicSize = extent;
        captureCamera.farClipPlane = CAPTURE_CAMERA_DISTANCE * 2f;
        captureCamera.depth = CAPTURE_CAMERA_DEPTH;
        captureCamera.clearFlags = CameraClearFlags.SolidColor;
        // The transparent clear color leaves everything outside the card transparent in the
        // texture.
        captureCamera.backgroundColor = Color.clear;
        captureCamera.targetTexture = target;
        canvas.worldCamera = captureCamera;

        // viewSize is the full side of the square view, twice the extent.
        viewSize = extent * 2f;
        frameHeight = frameRect.height;
        visibleSize = visible.size;
        return root;
    }
}
