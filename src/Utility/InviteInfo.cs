/*
 * Serializable server flags for system conditions.
 */
using System;

namespace Utility
{
    /// <summary>系統條件</summary>
    [Serializable]
    public class SystemConditionInfo
    {
        /// <summary>
        /// Newbie training flag read from the server data.
        /// </summary>
        public bool NewbieTraining;
    }
}
