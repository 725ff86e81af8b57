using UnityEngine;
using Utility.Singleton;

namespace Utility
{
    /// <summary>QA 怪物測試：只在非正式環境開放</summary>
    public class QA_MonsterTest : MonoBehaviour
    {
        public static bool IsAllowedEnvironment()
        {
            return Singleton<StaticData>.Inst.Environment != Environment.Prd;
        }
    }
}
