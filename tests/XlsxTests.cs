/*
 * Builds small one-sheet workbooks in memory with the Open XML SDK and feeds their bytes to
 * SpreadsheetParserImpl.Parse through a ComStream. Each parse gets a book-and-sheet name, an
 * R1C1-style range and the row and column letters. The tests then check the cells of the returned
 * ExcelData. GetCell takes zero-based offsets from the range's first row and column, while a
 * cell's RowIndex and ColIndex give its place on the sheet.
 */
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using OpenXmlTools;
using Xunit;

public class XlsxTests
{
    /// <summary>
    /// SpreadsheetML's main namespace is the default namespace of the raw XML, so the SDK reads it
    /// as worksheet and stylesheet elements.
    /// </summary>
    const string Main = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";

    /// <summary>
    /// A one-sheet workbook "Sheet1" from the rows' XML, with optional merges, numFmts, fonts,
    /// cellXfs and shared strings.
    /// </summary>
    static byte[] Book(string rows, string merges = "", string numFmts = "", string fonts = "",
        string xfs = "", params string[] strings)
    {
        var ms = new MemoryStream();
        using (var doc = SpreadsheetDocument.Create(ms, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook))
        {
            var wb = doc.AddWorkbookPart();
            var ws = wb.AddNewPart<WorksheetPart>();
            // mergeCells follows sheetData, as the schema orders them.
            ws.Worksheet = new Worksheet("<worksheet xmlns=\"" + Main + "\"><sheetData>" + rows + "</sheetData>" + merges + "</worksheet>");
            wb.Workbook = new Workbook(new Sheets(new Sheet { Name = "Sheet1", SheetId = 1, Id = wb.GetIdOfPart(ws) }));
            // Font 0 and cell format 0 are always present, so fonts passed in start at index 1 and
            // xfs at style index 1.
            wb.AddNewPart<WorkbookStylesPart>().Stylesheet = new Stylesheet("<styleSheet xmlns=\"" + Main + "\">"
                + (numFmts == "" ? "" : "<numFmts>" + numFmts + "</numFmts>")
                + "<fonts><font><sz val=\"11\"/><name val=\"Calibri\"/></font>" + fonts + "</fonts>"
                + "<cellXfs><xf numFmtId=\"0\" fontId=\"0\"/>" + xfs + "</cellXfs></styleSheet>");
            // Shared strings are indexed in argument order, so with Other and Title a cell with
            // t="s" and value 1 reads Title.
            if (strings.Length > 0)
                wb.AddNewPart<SharedStringTablePart>().SharedStringTable =
                    new SharedStringTable(strings.Select(s => new SharedStringItem(new Text(s))));
        }
        // The bytes are read after the using block, since disposing the document saves the package
        // into the stream.
        return ms.ToArray();
    }

    static ExcelData Parse(byte[] book, string range)
    {
        var parser = new SpreadsheetParserImpl();
        Assert.True(parser.Parse(new Stubs.ComStream(book), "[Book.xlsx]Sheet1", range, "R", "C"), parser.ErrorMessage);
        return parser.Data;
    }

    [Fact]
    public void ParseReadsTheRangesCells()
    {
        byte[] book = Book(
            "<row r=\"1\"><c r=\"A1\"><v>99</v></c></row>"
            + "<row r=\"2\"><c r=\"A2\" t=\"s\" s=\"4\"><v>1</v></c><c r=\"C2\" t=\"inlineStr\"><is><t>Inline</t></is></c></row>"
            + "<row r=\"3\"><c r=\"A3\" s=\"1\" t=\"n\"><v>45000</v></c><c r=\"B3\" s=\"2\"><v>0.25</v></c><c r=\"C3\" s=\"3\"><v>-1234.5</v></c></row>"
            + "<row r=\"4\"><c r=\"A4\" s=\"5\"><v>1</v></c><c r=\"B4\"><v>2</v></c><c r=\"C4\"><f t=\"shared\" ref=\"C4:C5\" si=\"0\">A4+B4</f><v>3</v></c></row>"
            + "<row r=\"5\"><c r=\"A5\"><v>3</v></c><c r=\"B5\"><v>4</v></c><c r=\"C5\"><f t=\"shared\" si=\"0\"/><v>7</v></c></row>",
            "<mergeCells count=\"1\"><mergeCell ref=\"A2:B2\"/></mergeCells>",
            "<numFmt numFmtId=\"164\" formatCode=\"&quot;$&quot;#,##0.0;(&quot;$&quot;#,##0.0)\"/>",
            "<font><b/><sz val=\"10\"/><name val=\"Arial\"/></font>",
            "<xf numFmtId=\"14\" fontId=\"0\"/><xf numFmtId=\"10\" fontId=\"0\"/><xf numFmtId=\"164\" fontId=\"1\"/>"
            + "<xf numFmtId=\"0\" fontId=\"0\"><alignment horizontal=\"center\"/></xf><xf numFmtId=\"3\" fontId=\"0\"/>",
            "Other", "Title");
        // Rows 2 to 5 and columns 1 to 3, so A1's 99 lies outside the range and GetCell(0, 0) is
        // A2.
        ExcelData data = Parse(book, "R2C1:R5C3");

        Assert.Equal(4, data.RowCount);
        Assert.Equal(3, data.ColCount);

        CellWrapper title = data.GetCell(0, 0);
        // A2 uses style 4, the centred format, and its merge with B2 gives a span of 2. C2 is not
        // merged and has span 1.
        Assert.Equal((1, "Title", 2, 2), (title.CellType, title.PlainText, title.Span, title.HorizontalAlignment));
        Assert.Equal((1, "Inline", 1), (data.GetCell(0, 2).CellType, data.GetCell(0, 2).PlainText, data.GetCell(0, 2).Span));

        // t="n", the type's default, leaves the date format to decide.
        CellWrapper date = data.GetCell(1, 0);
        Assert.Equal((2, "44939"), (date.CellType, date.DateValue));
        // GetCell(2, 0) is A4, whose style 5 uses built-in format 3, #,##0, which has no decimals.
        Assert.Equal(0, data.GetCell(2, 0).Precision);
        CellWrapper percent = data.GetCell(1, 1);
        // B3 uses built-in format 10, 0.00%, so 0.25 reads as 25 with % as its unit.
        Assert.Equal((0, "25", "%"), (percent.CellType, percent.PercentageValue, percent.GetUnit()));
        CellWrapper currency = data.GetCell(1, 2);
        // C3's custom format 164 has one decimal, grouping, a quoted $ and a bracketed negative
        // section; its font 1 is the bold Arial 10 passed in.
        Assert.Equal((0, 1, 1, "$", NegAs_e.NegAsBracket), (currency.CellType, currency.Precision, currency.DigitGrouping,
            currency.GetUnit(), currency.GetNegFormatting()));
        Assert.Equal(("Arial", 10, true), (currency.Font.FontName, currency.Font.FontSize, currency.Font.Bold));
        Assert.Equal("Calibri", data.GetCell(1, 0).Font.FontName);

        // The formula is rebased onto the range (row 2 becomes row 1); the shared one in C5 takes
        // C4's text shifted one row down.
        Assert.Equal((4, 3, "A3 + B3"), (data.GetCell(2, 2).RowIndex, data.GetCell(2, 2).ColIndex, data.GetCell(2, 2).CaseViewFormula));
        Assert.Equal("A4 + B4", data.GetCell(3, 2).CaseViewFormula);
        Assert.Null(data.GetCell(3, 0).CaseViewFormula);
    }

    [Fact]
    public void RangeNotationsPickRowsAndColumns()
    {
        // Row r holds columns 1 to width[r], each valued r*10+c; row 6 holds only G6.
        int[] width = { 0, 3, 4, 2, 3, 6 };
        string rows = "";
        // Row 2, for example, gets A2 to D2, valued 21 to 24.
        for (int r = 1; r <= 5; r++)
            rows += "<row r=\"" + r + "\">" + string.Concat(Enumerable.Range(1, width[r]).Select(c =>
                "<c r=\"" + (char)('A' + c - 1) + r + "\"><v>" + (r * 10 + c) + "</v></c>")) + "</row>";
        rows += "<row r=\"6\"><c r=\"G6\"><v>67</v></c></row>";
        byte[] book = Book(rows);

        // Whole columns end at the last row with a cell in them, whole rows at their last cell.
        foreach (var (range, rowCount, colCount, r, c, text) in new[] {
            ("R1C1:R5C3", 5, 3, 4, 2, "53"), ("R2C3", 1, 1, 0, 0, "23"), ("C1:C5", 5, 5, 4, 4, "55"), ("R2:R4", 3, 4, 0, 3, "24") })
        {
            // C1:C5 gives 5 rows because G6 lies in column 7, outside the columns asked for. R2:R4
            // gives 4 columns because row 2 reaches D2, the widest of rows 2 to 4.
            ExcelData data = Parse(book, range);
            Assert.Equal((range, rowCount, colCount, text), (range, data.RowCount, data.ColCount, data.GetCell(r, c).PlainText));
        }
    }

    [Fact]
    public void NumberFormatsGiveUnitAndNegativeStyle()
    {
        // &quot; is an escaped quote, because each format lands inside an XML attribute.
        string[] formats = {
            "[$€-407]#,##0.00;[Red]-[$€-407]#,##0.00",
            "#,##0 &quot;kg&quot;;#,##0 &quot;kg&quot; CR",
            "0%",
            "0.00;0.00",
            "0;&quot;&quot;",
        };
        // Cell i uses style i + 1, which the xf list maps to format 164 + i, so each -5 is read
        // through its own format.
        byte[] book = Book(
            "<row r=\"1\">" + string.Concat(formats.Select((f, i) => "<c r=\"" + (char)('A' + i) + "1\" s=\"" + (i + 1) + "\"><v>-5</v></c>")) + "</row>",
            numFmts: string.Concat(formats.Select((f, i) => "<numFmt numFmtId=\"" + (164 + i) + "\" formatCode=\"" + f + "\"/>")),
            xfs: string.Concat(formats.Select((f, i) => "<xf numFmtId=\"" + (164 + i) + "\" fontId=\"0\"/>")));
        ExcelData data = Parse(book, "R1C1:R1C5");

        // A leading € gives position 1, a trailing kg or % gives 2, and no unit gives 1. A
        // negative section equal to the positive one reads as NegAsPositive, and an empty one as
        // NegAsBlank.
        var expected = new[] {
            ("€", 1, NegAs_e.NegAsNeg),
            ("kg", 2, NegAs_e.NegAsCR),
            ("%", 2, NegAs_e.NegAsNeg),
            ("", 1, NegAs_e.NegAsPositive),
            ("", 1, NegAs_e.NegAsBlank),
        };
        for (int i = 0; i < formats.Length; i++)
        {
            CellWrapper cell = data.GetCell(0, i);
            Assert.Equal((formats[i], expected[i]), (formats[i], (cell.GetUnit(), cell.GetUnitPosition(), cell.GetNegFormatting())));
        }
    }

    [Fact]
    public void ParseFailsOnASheetNotInTheWorkbook()
    {
        var parser = new SpreadsheetParserImpl();
        // The book holds only Sheet1, so a sheet named Missing cannot be found.
        Assert.False(parser.Parse(new Stubs.ComStream(Book("<row r=\"1\"><c r=\"A1\"><v>1</v></c></row>")),
            "[Book.xlsx]Missing", "R1C1:R1C1", "R", "C"));
        Assert.False(string.IsNullOrEmpty(parser.ErrorMessage));
        Assert.Null(parser.Data);
    }
}
