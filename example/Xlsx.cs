using System;
using System.IO;

partial class Program
{
    /// <summary>
    /// xlsx FILE SHEET RANGE: the range in R/C notation, e.g. R1C1:R5C3. One line a cell:
    /// position, type, text, date or percentage value where the type has one, precision, font
    /// and CaseView formula.
    /// </summary>
    static int Xlsx(string[] args)
    {
        // The host's part: the file as a COM stream, the worksheet as [FILE]SHEET.
        var parser = new OpenXmlTools.SpreadsheetParserImpl();
        if (!parser.Parse(new Stubs.ComStream(args[0]), "[" + Path.GetFileName(args[0]) + "]" + args[1], args[2], "R", "C"))
        {
            Console.WriteLine("Parse failed: " + parser.ErrorMessage);
            parser.Close();
            return 1;
        }
        string[] types = { "number", "label", "date" };
        OpenXmlTools.ExcelData data = parser.Data;
        Console.WriteLine(data.RowCount + " rows x " + data.ColCount + " cols");
        for (int r = 0; r < data.RowCount; r++)
        {
            for (int c = 0; c < data.ColCount; c++)
            {
                OpenXmlTools.CellWrapper cell = data.GetCell(r, c);
                if (cell == null)
                    continue;
                string type = cell.CellType >= 0 && cell.CellType < types.Length ? types[cell.CellType] : cell.CellType.ToString();
                string line = "R" + cell.RowIndex + "C" + cell.ColIndex + " " + type + " \"" + cell.PlainText + "\"";
                if (cell.IsDateCell())
                    line += " date=" + cell.DateValue;
                else if (cell.IsNumberCell() && cell.GetUnit() == "%")
                    line += " pct=" + cell.PercentageValue;
                if (cell.Span > 1)
                    line += " span=" + cell.Span;
                line += " prec=" + cell.Precision;
                OpenXmlTools.OfficeFont font = cell.Font;
                line += " font=" + font.FontName + "/" + font.FontSize + (font.Bold ? "/b" : "") + (font.Italic ? "/i" : "");
                if (cell.CaseViewFormula != null)
                    line += " cv=" + cell.CaseViewFormula;
                Console.WriteLine(line);
            }
        }
        parser.Close();
        return 0;
    }
}
