using UnityEngine;

namespace Utility
{
    /// <summary>
    /// 戰鬥紀錄（回放）解析服務；紀錄功能由戰鬥模組接上
    /// </summary>
    public class RecordParse : MonoBehaviour, IGameService
    {
    }
}
