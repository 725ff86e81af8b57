/*
 * Passes a message to Unity's Debug.Log and adds nothing to it.
 */
using UnityEngine;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 開發用紀錄
    /// </summary>
    public class EditLog : Singleton<EditLog>
    {
        public void Log(string message)
        {
            Debug.Log(message);
        }
    }
}
