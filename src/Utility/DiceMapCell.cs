/*
 * A plain data row for one special map cell: its number, type, parameter and icon.
 */
namespace Utility
{
    /// <summary>環島地圖的特殊格</summary>
    public class DiceMapCell
    {
        public int CELL_NO;
        public string CELL_TYPE;
        public int CELL_PARAM;
        public string CELL_ICON;
    }
}
