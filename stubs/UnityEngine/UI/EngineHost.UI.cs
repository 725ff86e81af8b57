// Stand-in for the player's input and screen: the driver part of EngineHost (Find, Tap, Type, Screen)
// used by the Player console and the tests in place of a finger and a display.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        // "A/b/c"：先從名為 A 的根節點找，再找任何地方名為 A 的節點；單一名稱 = 深度優先第一個 active 節點
        public static GameObject Find(string path)
        {
            // Looks up UI objects by slash-separated name paths, fakes taps and typing by sending
            // event-system callbacks straight to the found object, and prints the active hierarchy
            // as indented text with component summaries. Tap and Type both go through Find, and
            // Screen walks the same roots.
            if (string.IsNullOrEmpty(path)) return null;
            var parts = path.Trim('/').Split('/');
            var roots = Roots.Where(r => r != null && r.activeInHierarchy).ToArray();
            foreach (var r in roots)
            {
                if (r.name != parts[0]) continue;
                var hit = Walk(r.transform, parts, 1);
                if (hit != null) return hit.gameObject;
            }
            foreach (var r in roots)
            {
                var hit = Search(r.transform, parts);
                if (hit != null) return hit.gameObject;
            }
            return null;
        }

        static Transform Search(Transform t, string[] parts)
        {
            if (t.name == parts[0]) { var hit = Walk(t, parts, 1); if (hit != null) return hit; }
            for (int i = 0; i < t.childCount; i++)
            {
                var c = t.GetChild(i);
                if (!c.gameObject.activeSelf) continue;
                var hit = Search(c, parts);
                if (hit != null) return hit;
            }
            return null;
        }

        // 沿路徑往下，同名子節點逐一嘗試
        static Transform Walk(Transform t, string[] parts, int index)
        {
            if (index == parts.Length) return t;
            for (int i = 0; i < t.childCount; i++)
            {
                var c = t.GetChild(i);
                if (c.name != parts[index] || !c.gameObject.activeSelf) continue;
                var hit = Walk(c, parts, index + 1);
                if (hit != null) return hit;
            }
            return null;
        }

        // 上層 CanvasGroup 不擋射線才點得到
        static bool BlocksRaycasts(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                var g = t.GetComponent<CanvasGroup>();
                if (g == null || !g.enabled) continue;
                if (!g.blocksRaycasts) return false;
                if (g.ignoreParentGroups) break;
            }
            return true;
        }

        // 同 Unity 的點擊：按下、放開、點擊，各自送到自身或最近能處理的上層節點
        public static bool Tap(string path)
        {
            var go = Find(path);
            // No raycast is cast, unlike Unity's event system: an object drawn on top or a
            // raycastTarget set to false does not stop the tap, and only an enabled CanvasGroup
            // above it with blocksRaycasts off does.
            if (go == null || !BlocksRaycasts(go.transform)) return false;
            var data = new PointerEventData(EventSystem.current) { pointerId = -1, button = PointerEventData.InputButton.Left, clickCount = 1, eligibleForClick = true };
            data.pointerPressRaycast = data.pointerCurrentRaycast = new RaycastResult { gameObject = go };
            data.pointerEnter = go;
            var down = ExecuteEvents.ExecuteHierarchy<IPointerDownHandler>(go, data, (h, d) => h.OnPointerDown((PointerEventData)d));
            var click = ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
            var press = down ?? click;
            data.pointerPress = press;
            data.rawPointerPress = go;
            if (press != null) ExecuteEvents.Execute<IPointerUpHandler>(press, data, (h, d) => h.OnPointerUp((PointerEventData)d));
            if (click != null && click == press) ExecuteEvents.Execute<IPointerClickHandler>(click, data, (h, d) => h.OnPointerClick((PointerEventData)d));
            return press != null;
        }

        // 打字：設定文字（觸發 onValueChanged），再結束編輯（onEndEdit）
        public static bool Type(string path, string text)
        {
            var go = Find(path);
            var field = go != null ? go.GetComponentInChildren<InputField>() : null;
            if (field == null || !field.IsActive() || !field.IsInteractable() || field.readOnly) return false;
            field.ActivateInputField();
            field.text = text;
            field.EndEdit();
            return true;
        }

        // 目前畫面：一個節點一行，縮排表示層級
        public static string Screen(string path = null)
        {
            var sb = new StringBuilder();
            if (path == null) { foreach (var r in Roots.ToArray()) if (r != null && r.activeInHierarchy) Dump(r.transform, 0, sb); }
            else { var go = Find(path); if (go != null) Dump(go.transform, 0, sb); }
            return sb.ToString();
        }

        static void Dump(Transform t, int depth, StringBuilder sb)
        {
            sb.Append(' ', depth * 2).Append(t.name);
            if (t.localScale != Vector3.one) sb.Append(" [scale ").Append(t.localScale.x.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture)).Append(']');
            foreach (var c in t.GetComponents<Behaviour>())
            {
                if (c == null || !c.isActiveAndEnabled) continue;
                switch (c)
                {
                    case InputField f: sb.Append(" [InputField \"").Append(Escape(f.text)).Append("\"]"); break;
                    case Text x: sb.Append(" [Text \"").Append(Escape(x.text)).Append("\"]"); break;
                    case Image i: sb.Append(" [Image ").Append(i.sprite != null ? i.sprite.name : "-").Append(']'); break;
                    case Spine.Unity.SkeletonGraphic sg: sb.Append(" [Spine ").Append(sg.skeletonDataAsset != null ? sg.skeletonDataAsset.name : "-").Append(']'); break;
                    case Toggle g: sb.Append(" [Toggle ").Append(g.isOn ? "on" : "off").Append(']'); break;
                    case Button b: sb.Append(b.IsInteractable() ? " [Button]" : " [Button disabled]"); break;
                    case CanvasGroup g when g.alpha <= 0f: sb.Append(" [hidden]"); break;
                    case Camera cam: sb.Append(" [Camera rect=").Append(cam.rect).Append(']'); break;
                    case CanvasScaler s: sb.Append(" [CanvasScaler ").Append(s.referenceResolution.x).Append('x').Append(s.referenceResolution.y)
                        .Append(" match=").Append(s.matchWidthOrHeight.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture)).Append(']'); break;
                    case AudioSource a: sb.Append(" [Audio ").Append(a.playingClip != null ? a.playingClip.name : "-").Append(a.isPlaying ? " playing" : " stopped")
                        .Append(" vol=").Append(a.volume.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture)).Append(a.mute ? " mute]" : "]"); break;
                }
            }
            sb.Append('\n');
            for (int i = 0; i < t.childCount; i++)
            {
                var c = t.GetChild(i);
                if (c.gameObject.activeSelf) Dump(c, depth + 1, sb);
            }
        }

        static string Escape(string s) => (s ?? "").Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\"", "\\\"");
    }
}
