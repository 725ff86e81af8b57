using UnityEngine;

namespace Utility
{
    /// <summary>
    /// 基礎系統常駐物件（跨場景）
    /// </summary>
    public class BaseServiceSystem : MonoBehaviour, IGameService
    {
    }
}
