using UnityEngine;

namespace Utility
{
    /// <summary>
    /// 我方技能表現方法集（戰鬥模組使用）
    /// </summary>
    public class UserSkillMethod : MonoBehaviour, IGameService
    {
    }
}
