/*
 * Converts a server field name to a table column name. The override map is checked first;
 * otherwise words are split at case changes and upper-cased with the invariant culture.
 */
using System.Text;

namespace Utility
{
    public static partial class ThemeSeasonNet
    {
        /// <summary>
        /// 伺服器欄位名（PascalCase）→ 表格欄位名（UPPER_SNAKE）：
        /// "SeasonID" → "SEASON_ID"、"LobbyBGM" → "LOBBY_BGM"；GoFieldOverrides 列出的例外照表換。
        /// 已是 UPPER_SNAKE 的名字不變。
        /// </summary>
        private static string TableKey(string name)
        {
            // Null or empty input is returned unchanged.
            if (string.IsNullOrEmpty(name))
                return name;
            if (GoFieldOverrides.TryGetValue(name, out string key))
                return key;
            var result = new StringBuilder(name.Length + 8);
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                // 大寫字母開新詞：前一字是小寫或數字，或是縮寫的最後一個字母（後接小寫）
                if (i > 0 && char.IsUpper(c) && name[i - 1] != '_'
                    && (char.IsLower(name[i - 1]) || char.IsDigit(name[i - 1])
                        || (i + 1 < name.Length && char.IsLower(name[i + 1]) && char.IsUpper(name[i - 1]))))
                    result.Append('_');
                // Trace "HTTPServer": only S gets an underscore, being upper after upper P and
                // before lower e, giving HTTP_SERVER. "Level2Name" gives LEVEL2_NAME, since a
                // digit before an upper letter also splits.
                result.Append(char.ToUpperInvariant(c));
            }
            return result.ToString();
        }
    }
}
