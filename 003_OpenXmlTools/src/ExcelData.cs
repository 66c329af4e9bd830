/*
 * Lists the ways a negative number may be shown, and defines the COM interface giving a sheet's
 * row and column counts and its cells, fetched by row and column or as whole rows.
 */
using System.Runtime.InteropServices;
using System;

namespace OpenXmlTools
{
    public enum NegAs_e
    {
        /// <summary>
        /// NegAsMinValue shares 0 with NegAsBracket and NegAsMaxValue shares 7 with NegAsTriangle,
        /// so the Min and Max names mark the ends of the range rather than adding styles.
        /// </summary>
        NegAsMinValue = 0,
        NegAsBracket = 0,
        NegAsNeg = 1,
        NegAsCR = 2,
        NegAsZero = 3,
        NegAsRBracket = 4,
        NegAsPositive = 5,
        NegAsBlank = 6,
        NegAsTriangle = 7,
        NegAsMaxValue = 7,
        NegAsIndeterminate = -1
    }


    [ComVisible(true)]
    [Guid("CFDAE5C6-1F54-4984-93D4-940D6CD92402")]
    public interface ExcelData
    {
        int RowCount { get; }
        int ColCount { get; }
        CellWrapper GetCell(int i, int j);
        RowWrapper GetRow(int i);

    }
}
