/*
 * Finds a node under a root by name or slash path, caching each hit under its lookup string in the
 * supplied dictionary.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Utility.Other
{
    public static class Utilities
    {
        /// <summary>
        /// 在 root 底下找節點：先當路徑（"a/b/c"）找直屬路徑，找不到再往下層找同名節點（路徑則比對其第一段）。
        /// 找到的節點存入快取；找不到回傳 null（不快取）。
        /// </summary>
        public static GameObject Select(this Dictionary<string, GameObject> cache, Transform root, string nameOrPath)
        {
            if (root == null || string.IsNullOrEmpty(nameOrPath)) return null;
            // A cached entry whose object was destroyed compares equal to null and falls through
            // to a fresh search.
            if (cache != null && cache.TryGetValue(nameOrPath, out var cached) && cached != null)
            {
                return cached;
            }

            var found = root.Find(nameOrPath);
            if (found == null)
            {
                int slash = nameOrPath.IndexOf('/');
                string first = slash < 0 ? nameOrPath : nameOrPath.Substring(0, slash);
                string rest = slash < 0 ? null : nameOrPath.Substring(slash + 1);
                // 廣度優先，較淺的同名節點優先
                var queue = new Queue<Transform>();
                queue.Enqueue(root);
                while (queue.Count > 0 && found == null)
                {
                    var node = queue.Dequeue();
                    for (int i = 0; i < node.childCount; i++)
                    {
                        var child = node.GetChild(i);
                        // For a path such as a/b/c, a descendant named a matches only if it has
                        // b/c below it; otherwise the search goes on, so a deeper a can still win.
                        if (child.name == first)
                        {
                            found = rest == null ? child : child.Find(rest);
                            // The break ends only the child loop; the outer while stops because
                            // found is now set.
                            if (found != null) break;
                        }
                        queue.Enqueue(child);
                    }
                }
            }

            if (found == null) return null;
            if (cache != null)
            {
                cache[nameOrPath] = found.gameObject;
            }
            return found.gameObject;
        }
    }
}
