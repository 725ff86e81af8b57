using System.Collections.Generic;

namespace Utility
{
    /// <summary>
    /// 資料表載入檢查紀錄："表名 _ True/False"
    /// </summary>
    public class TableCheck : Singleton.Singleton<TableCheck>
    {
        public List<string> CheckTableList = new List<string>();
    }
}
