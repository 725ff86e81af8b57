using System.Collections.Generic;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 表格載入檢查：每張表載入時記一筆 "名稱 _ True|False|Missing"。
    /// </summary>
    public class TableCheck : Singleton<TableCheck>
    {
        public List<string> CheckTableList = new List<string>();
    }
}
