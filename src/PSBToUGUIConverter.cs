/*
 * Converts a hierarchy from a PSB import into UGUI, run from the component's context menu. It
 * first walks the tree bottom-up, giving every node without a SpriteRenderer a centered
 * RectTransform positioned at its local position times PPU, with the root sized to canvasSize. It
 * then replaces each SpriteRenderer with a non-raycast Image sized from the sprite bounds, and
 * finally reverses the sibling order at every level.
 */
using UnityEngine;
using UnityEngine.UI;

public class PSBToUGUIConverter : MonoBehaviour
{
    // PPU：PSB 中 1 大單位 = 100 個設計稿像素
    private const float PPU = 100f;

    [ContextMenu("Convert SpriteRenderer to Image")]
    private void Convert()
    {
        UpgradeGroupTransforms(transform, isRoot: true);

        var sprites = GetComponentsInChildren<SpriteRenderer>(true);
        int replacedHD = 0;

        foreach (var sr in sprites)
        {
            var go = sr.gameObject;

            // 直接取得 SpriteRenderer 指向的原始 Sprite，不做路徑替換
            Sprite originalSprite = sr.sprite;

            // localPosition 換算成設計稿像素，y 再減去 canvas_height/2
            Vector2 uiPos = new Vector2(
                go.transform.localPosition.x * PPU,
                go.transform.localPosition.y * PPU - canvasSize.y * 0.5f
            );

            // With the default 1080x2400 canvas, local position (1.5, 12) becomes anchored (150,
            // 1200 - 1200) = (150, 0).
            Quaternion originalRot = go.transform.localRotation;
            Vector3 originalScale = go.transform.localScale;

            // 移除 PSB 原生的 SpriteRenderer
            if (Application.isPlaying)
                Object.Destroy(sr);
            else
                Object.DestroyImmediate(sr);

            // 加上 Image 元件
            var img = go.AddComponent<Image>();
            // raycastTarget off keeps the converted images from intercepting UI input.
            img.raycastTarget = false;
            img.sprite = originalSprite;

            // RectTransform 設定（在 Image 加入後自動建立）
            var rt = go.GetComponent<RectTransform>();
            rt.anchorMin = new Vector2(0.5f, 0.5f);
            rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = new Vector2(0.5f, 0.5f); // 保持 sprite 中心即原點

            // 用 Sprite bounds 大小還原 RectTransform 尺寸（大單位 → 設計稿像素）
            if (img.sprite != null)
            {
                var bounds = img.sprite.bounds;
                // sprite.bounds is in world units, so a 2.5 x 1 unit sprite gets a 250 x 100
                // sizeDelta.
                rt.sizeDelta = new Vector2(bounds.size.x * PPU, bounds.size.y * PPU);
            }

            // 保留原本的旋轉與縮放（PSB 圖片可能翻轉）
            rt.anchoredPosition = uiPos;
            rt.localRotation = originalRot;
            rt.localScale = originalScale;
        }

        ReverseChildrenOrder(transform);
        Debug.Log($"轉換完成！共 {sprites.Length} 個 SpriteRenderer → Image，替換高清圖 {replacedHD} 張");
    }

    // 從後往前遞迴，確保子節點先轉換
    // isRoot = true 時為根節點：尺寸設為 canvasSize，不套用 localPosition
    private void UpgradeGroupTransforms(Transform node, bool isRoot = false)
    {
        // 先把子節點全部處理完（後往前，避免改變索引）
        for (int i = node.childCount - 1; i >= 0; i--)
            UpgradeGroupTransforms(node.GetChild(i));

        // SpriteRenderer → 交給 Convert，這裡不動
        if (node.GetComponent<SpriteRenderer>() != null) return;

        // --- 純 Group 節點：Transform → RectTransform ---

        Vector3 savedLocalPos = node.localPosition;
        Quaternion savedLocalRot = node.localRotation;
        Vector3 savedLocalScale = node.localScale;

        var rt = node.GetComponent<RectTransform>();
        if (rt == null)
            rt = node.gameObject.AddComponent<RectTransform>();

        // Rotation and scale come from the values saved before the RectTransform was added; the
        // position is rewritten below in pixel units.
        rt.localRotation = savedLocalRot;
        rt.localScale = savedLocalScale;

        rt.pivot = new Vector2(0.5f, 0.5f);
        rt.anchorMin = new Vector2(0.5f, 0.5f);
        rt.anchorMax = new Vector2(0.5f, 0.5f);

        if (isRoot)
        {
            // 根節點：尺寸設為設計稿大小，position 歸零
            rt.sizeDelta = canvasSize;
            rt.anchoredPosition = Vector2.zero;
        }
        else
        {
            // Example: group local position (-2, 3.5) becomes anchored (-200, 350); unlike
            // sprites, no half-canvas y offset is applied.
            rt.anchoredPosition = new Vector2(savedLocalPos.x * PPU, savedLocalPos.y * PPU);
        }
    }

    // 把每個 parent 底下的子節點順序反轉（最後一個排最前，對應 Hierarchy 最逼頂）
    private void ReverseChildrenOrder(Transform parent)
    {
        int count = parent.childCount;
        // Each pass takes the current first child and moves it in front of those already moved.
        // Example: A,B,C: A to index 2 gives B,C,A; B to index 1 gives C,B,A; C to index 0 leaves
        // C,B,A.
        for (int i = 0; i < count; i++)
            parent.GetChild(0).SetSiblingIndex(count - 1 - i);

        foreach (Transform child in parent)
            if (child.childCount > 0)
                ReverseChildrenOrder(child);
    }

    /// <summary>
    /// Used as the root's sizeDelta and, halved, as the y offset subtracted from every sprite
    /// position.
    /// </summary>
    [Tooltip("PSB 設計稿尺寸（例如 1080x2400）")]
    public Vector2 canvasSize = new Vector2(1080, 2400);

    [Tooltip("高清圖檔的根資料夾（Assets 內路徑，例如 Assets/Project/Texture）\n留空則不替換圖片")]
    public string hdTextureRootFolder = "";
}
