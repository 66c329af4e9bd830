/*
 * COM view of one sheet row: its index, its height, and its cells read by position up to
 * CellCount.
 */
using System.Runtime.InteropServices;
using System;

namespace OpenXmlTools
{
    [ComVisible(true)]
    [Guid("83A24742-4EB2-408C-AD62-00EEDFE54A8E")]
    public interface RowWrapper
    {
        int RowIndex { get; }
        int CellCount { get; }
        double RowHeight { get; }

        CellWrapper GetCell(int i);
    }
}
