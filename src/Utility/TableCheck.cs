/*
 * Singleton list of table load result strings. The spec list handler logs it after loading.
 */
using System.Collections.Generic;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 資料表載入檢查：每張表載入後記一筆「表名 _ True/Missing」
    /// </summary>
    public class TableCheck : Singleton<TableCheck>
    {
        public List<string> CheckTableList = new List<string>();
    }
}
