/*
 * Holds a cell-click callback taking an index, and a selected index that starts at -1.
 */
using System;

public class Context
{
    public Action<int> OnCellClicked;
    public int SelectedIndex = -1;
}
