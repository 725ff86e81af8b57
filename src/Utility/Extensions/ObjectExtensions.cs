/*
 * A null check that also treats destroyed Unity objects as null, which a plain == on object does
 * not.
 */
namespace Utility.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// null 判斷；UnityEngine.Object 已銷毀也算 null
        /// </summary>
        public static bool IsNull(this object obj)
        {
            if (obj is UnityEngine.Object unityObject) return unityObject == null;
            return obj == null;
        }
    }
}
