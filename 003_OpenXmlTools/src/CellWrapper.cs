/*
 * COM view of one spreadsheet cell: its row and column, type, span and font, its text in plain,
 * quoted and escaped forms, alignment and wrapping, and how numbers, dates and percentages are
 * shown. IsDateCell, IsStringCell and IsNumberCell classify the cell. The format, unit, precision
 * and date getters describe how its value is displayed.
 */
using System;
using System.Runtime.InteropServices;


namespace OpenXmlTools
{
    [ComVisible(true)]
    [Guid("1CDD2A04-8AFC-4CCC-A4B8-F95227C3E101")]
    public interface CellWrapper
    {
        int RowIndex { get; }
        int ColIndex { get; }
        int CellType { get; }
        String PlainText { get; }
        String PlainTextWithQuote { get; }
        String PlainTextEscaped { get; }
        String CaseViewFormula { get; }
        int Span { get; }
        String Diagnostic { get; }
        OfficeFont Font { get; }

        //get specific infomation
        bool IsDateCell();
        bool IsStringCell();
        bool IsNumberCell();
        /// <summary>
        /// Returns one of the NegAs_e values declared beside ExcelData, where NegAsIndeterminate is
        /// -1 and lies outside the 0 to 7 range.
        /// </summary>
        NegAs_e GetNegFormatting();
        int GetPositiveFormat();
        int GetNegativeFormat();
        int GetZeroFormat();
        string GetUnit();
        int GetUnitPosition();
        int Precision { get; }
        int DigitGrouping { get; }
        String DateValue { get; }
        bool IsUsingSystemLongDate();
        bool IsUsingSystemShortDate();
        bool IsUsingSystemCurrencyFormat();
        String PercentageValue { get; }
        string GetDateFormatString();
        string GetDateLocale();
        bool WrapText { get; }
        int VerticalAlignment { get; }
        int HorizontalAlignment { get; }
        int Orientation { get; }

        string GetDateStyle();


    }
}
