/*
 * Formats numbers with thousands separators in the invariant culture, so the output does not
 * change with the device locale.
 */
using System.Globalization;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 數量顯示格式：千分位
    /// </summary>
    public class CurrencyConverter : Singleton<CurrencyConverter>
    {
        public string FormatConversion(long value)
        {
            return value.ToString("N0", CultureInfo.InvariantCulture);
        }

        /// <summary>decimals 為小數位數</summary>
        public string FormatConversion(int value, int decimals)
        {
            // For example, value 1234567 with decimals 2 gives 1,234,567.00.
            return value.ToString("N" + decimals, CultureInfo.InvariantCulture);
        }
    }
}
