/*
 * Returns the GameObject's existing component of type T, or attaches a new one when it has none.
 */
using UnityEngine;

namespace Utility.Extensions
{
    public static class GameObjectExtensions
    {
        /// <summary>
        /// 取得元件，沒有就加上。
        /// </summary>
        public static T GetOrAddComponent<T>(this GameObject go) where T : Component
        {
            var component = go.GetComponent<T>();
            return component != null ? component : go.AddComponent<T>();
        }
    }
}
