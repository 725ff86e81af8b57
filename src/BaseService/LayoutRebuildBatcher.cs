/*
 * Collects RectTransforms that need a layout rebuild and rebuilds each once, just before canvases
 * render. RequestRebuild adds to a static HashSet, creating a persistent batcher object on first
 * use, so repeated requests for one RectTransform in a frame become a single rebuild. The enabled
 * batcher hooks FlushPending to Canvas.willRenderCanvases, which drains the set.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BaseService
{
    /// <summary>
    /// 同一影格內的版面重建請求，於 willRenderCanvases 時一次重建。
    /// 本類把同影格內的 ForceRebuildLayoutImmediate 合併成一次，避免過量立即重建。
    /// </summary>
    public class LayoutRebuildBatcher : MonoBehaviour
    {
        static readonly HashSet<RectTransform> Pending = new HashSet<RectTransform>();
        static LayoutRebuildBatcher _instance;

        void OnEnable()
        {
            _instance = this;
            Canvas.willRenderCanvases += FlushPending;
        }

        void OnDisable()
        {
            Canvas.willRenderCanvases -= FlushPending;
            if (_instance == this) _instance = null;
        }

        /// <summary>
        /// 請求一次版面重建；物件未啟用時略過。
        /// </summary>
        public static void RequestRebuild(RectTransform rect)
        {
            if (rect == null || !rect.gameObject.activeInHierarchy) return;
            EnsureInstance();
            Pending.Add(rect);
        }

        static void EnsureInstance()
        {
            if (_instance != null) return;
            var go = new GameObject("LayoutRebuildBatcher");
            _instance = go.AddComponent<LayoutRebuildBatcher>();
            DontDestroyOnLoad(go);
        }

        static void FlushPending()
        {
            if (Pending.Count == 0) return;
            // Copying and clearing before rebuilding sends requests made during a rebuild to the
            // next flush instead of changing the set being looped over.
            var list = new List<RectTransform>(Pending);
            Pending.Clear();
            for (int i = 0; i < list.Count; i++)
            {
                var r = list[i];
                // Skips entries destroyed since they were queued.
                if (r == null || r.gameObject == null) continue;
                UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(r);
            }
        }
    }
}
