using System;
using System.Collections.Generic;

namespace Utility
{
    /// <summary>
    /// skin|list 回覆：帳號已擁有的時裝 ID
    /// </summary>
    [Serializable]
    public class SkinListInfo
    {
        public List<int> Skins = new List<int>();
    }
}
