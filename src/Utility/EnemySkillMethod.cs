using UnityEngine;

namespace Utility
{
    /// <summary>
    /// 敵方技能表現方法集（戰鬥模組使用）
    /// </summary>
    public class EnemySkillMethod : MonoBehaviour, IGameService
    {
    }
}
