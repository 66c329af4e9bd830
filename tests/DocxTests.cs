/*
 * Builds small .docx files in memory and checks what WordProcessingMLParserImpl reads from them
 * through a ComStream. Doc assembles the body, styles, settings, theme and optional numbering
 * parts from raw XML. Parse asserts success and returns the parser, and Cell wraps text in a table
 * cell with one paragraph. The expected numbers use the library's units: lengths in hundredths of
 * a point, font sizes in points and colours as COLORREF (0xBBGGRR).
 */
using System.IO;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using OpenXmlTools;
using Xunit;
using A = DocumentFormat.OpenXml.Drawing;

public class DocxTests
{
    /// <summary>
    /// The WordprocessingML namespace, declared on every root element that the helpers build from
    /// XML strings.
    /// </summary>
    const string W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

    /// <summary>
    /// A document from the body's XML and the styles' XML, with a theme (dark1 000000, light1
    /// FFFFFF, accent1 4F81BD), settings (default tab 708, bg1 light1, t1 dark1) and optional
    /// numbering.
    /// </summary>
    static byte[] Doc(string body, string styles = "", string numbering = null)
    {
        var ms = new MemoryStream();
        using (var doc = WordprocessingDocument.Create(ms, WordprocessingDocumentType.Document))
        {
            var main = doc.AddMainDocumentPart();
            main.Document = new Document("<w:document xmlns:w=\"" + W + "\"><w:body>" + body + "</w:body></w:document>");
            main.AddNewPart<StyleDefinitionsPart>().Styles = new Styles("<w:styles xmlns:w=\"" + W + "\">" + styles + "</w:styles>");
            // The settings carry the default tab stop from which TabWrapper.DefaultPos is derived,
            // and the mapping that sends background1 to light1 and text1 to dark1 in the theme
            // test.
            main.AddNewPart<DocumentSettingsPart>().Settings = new Settings("<w:settings xmlns:w=\"" + W + "\">"
                + "<w:defaultTabStop w:val=\"708\"/><w:clrSchemeMapping w:bg1=\"light1\" w:t1=\"dark1\"/></w:settings>");
            main.AddNewPart<ThemePart>().Theme = new A.Theme("<a:theme xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" name=\"T\">"
                + "<a:themeElements><a:clrScheme name=\"C\"><a:dk1><a:srgbClr val=\"000000\"/></a:dk1><a:lt1><a:srgbClr val=\"FFFFFF\"/></a:lt1>"
                + "<a:accent1><a:srgbClr val=\"4F81BD\"/></a:accent1></a:clrScheme></a:themeElements></a:theme>");
            if (numbering != null)
                main.AddNewPart<NumberingDefinitionsPart>().Numbering = new Numbering("<w:numbering xmlns:w=\"" + W + "\">" + numbering + "</w:numbering>");
        }
        // ToArray is called after the using block, once disposing the package has written it into
        // the stream.
        return ms.ToArray();
    }

    static WordProcessingMLParserImpl Parse(byte[] docx)
    {
        var parser = new WordProcessingMLParserImpl();
        // The parser's error message becomes the assertion's message, so a failed parse says why
        // it failed.
        Assert.True(parser.Parse(new Stubs.ComStream(docx)), parser.ErrorMessage);
        return parser;
    }

    static string Cell(string text, string cellPr = "")
    {
        return "<w:tc>" + cellPr + "<w:p><w:r><w:t>" + text + "</w:t></w:r></w:p></w:tc>";
    }

    [Fact]
    public void ParseReadsParagraphsAndTables()
    {
        byte[] docx = Doc(
            "<w:p><w:pPr><w:numPr><w:ilvl w:val=\"0\"/><w:numId w:val=\"1\"/></w:numPr>"
            + "<w:tabs><w:tab w:val=\"clear\" w:pos=\"1000\"/><w:tab w:val=\"right\" w:leader=\"dot\" w:pos=\"9000\"/></w:tabs></w:pPr>"
            + "<w:r><w:rPr><w:rFonts w:ascii=\"Arial\"/><w:b/><w:i/><w:caps/><w:color w:val=\"FF8000\"/><w:sz w:val=\"28\"/>"
            + "<w:u w:val=\"single\"/><w:vertAlign w:val=\"superscript\"/></w:rPr><w:t>Item</w:t></w:r>"
            + "<w:r><w:rPr><w:smallCaps/><w:vertAlign w:val=\"subscript\"/></w:rPr><w:tab/><w:t>2</w:t></w:r></w:p>"
            + "<w:p><w:pPr><w:pBdr><w:top w:val=\"single\" w:sz=\"12\" w:space=\"1\" w:color=\"FF0000\"/>"
            + "<w:bottom w:val=\"double\" w:sz=\"4\" w:space=\"0\" w:color=\"auto\"/></w:pBdr><w:jc w:val=\"center\"/></w:pPr>"
            + "<w:r><w:t>Boxed</w:t></w:r></w:p>"
            + "<w:tbl><w:tblPr><w:tblStyle w:val=\"Grid\"/><w:tblW w:w=\"5000\" w:type=\"dxa\"/><w:tblLook w:val=\"0020\"/></w:tblPr>"
            + "<w:tblGrid><w:gridCol w:w=\"2000\"/><w:gridCol w:w=\"3000\"/></w:tblGrid>"
            + "<w:tr><w:trPr><w:cnfStyle w:val=\"100000000000\"/></w:trPr>" + Cell("Head", "<w:tcPr><w:cnfStyle w:val=\"000000001000\"/></w:tcPr>") + Cell("B") + "</w:tr>"
            + "<w:tr>" + Cell("Total", "<w:tcPr><w:tcW w:w=\"5000\" w:type=\"dxa\"/><w:gridSpan w:val=\"2\"/></w:tcPr>") + "</w:tr></w:tbl>"
            + "<w:p/><w:p/>",
            "<w:style w:type=\"table\" w:styleId=\"Grid\"><w:tblPr><w:tblBorders><w:top w:val=\"single\" w:sz=\"4\"/></w:tblBorders></w:tblPr>"
            + "<w:tblStylePr w:type=\"firstRow\"><w:rPr><w:b/></w:rPr></w:tblStylePr>"
            + "<w:tblStylePr w:type=\"nwCell\"><w:rPr><w:i/></w:rPr></w:tblStylePr></w:style>",
            "<w:abstractNum w:abstractNumId=\"0\"><w:lvl w:ilvl=\"0\"><w:start w:val=\"3\"/><w:numFmt w:val=\"decimal\"/>"
            + "<w:pPr><w:ind w:left=\"720\" w:hanging=\"360\"/></w:pPr></w:lvl></w:abstractNum>"
            + "<w:num w:numId=\"1\"><w:abstractNumId w:val=\"0\"/></w:num>");
        var parser = Parse(docx);

        // Five elements: two paragraphs, the table, then the two empty paragraphs at the end of
        // the body.
        Assert.Equal(new[] { "Paragraph", "Paragraph", "Table", "Paragraph", "Paragraph" },
            new[] { parser.GetType(0), parser.GetType(1), parser.GetType(2), parser.GetType(3), parser.GetType(4) });
        Assert.True(parser.HasTable() && parser.IsTable(2) && parser.IsPara(3));

        // Chunks: the two paragraphs before the table, and the two the body ends on (no sectPr).
        var item = (ParaWrapper) parser.GetElement(0);
        var last = (ParaWrapper) parser.GetElement(3);
        Assert.True(item.IsChunkFirst && last.IsChunkFirst && !((ParaWrapper) parser.GetElement(1)).IsChunkFirst);
        Assert.Equal(2, item.ChunkParaCount);
        Assert.Equal(2, last.ChunkParaCount);

        Assert.Equal(1, item.NumId);
        Assert.Equal(0, item.NumLvl);
        Assert.Equal(3, item.NumberingLevel.Start);
        // Indents come from the numbering level in twips: a left indent of 720 twips is 36 points,
        // giving 3600, and a hanging indent of 360 gives a first-line indent of -1800.
        Assert.Equal(3600, item.Properties.IndentLeft);
        Assert.Equal(-1800, item.Properties.IndentFirst);
        // The cleared tab is dropped.
        Assert.Equal(1, item.Properties.TabsCount);
        TabWrapper tab = item.Properties.GetTab(0);
        // The right tab at 9000 twips is 450 points, giving 45000; the dot leader reads as 1 and
        // right alignment as 3. DefaultPos 3540 is the 708-twip default tab stop, which is 35.4
        // points.
        Assert.Equal(new[] { 45000, 3, 1, 3540 }, new[] { tab.Position, tab.Justification, tab.TabLeader, tab.DefaultPos });

        RunPr r = item.GetRun(0).Properties;
        Assert.Equal("Item", item.GetRun(0).Text);
        Assert.True(r.Bold && r.Italic && r.Underline && r.AllCaps && r.Superscript && !r.SmallCaps && !r.Subscript);
        Assert.Equal("Arial", r.FontName);
        // sz counts half-points, so 28 gives 14. FF8000 in the file is red FF, green 80 and blue
        // 00, which COLORREF stores as 0x0080FF.
        Assert.Equal(14, r.FontSize);
        Assert.Equal(0x0080FF, r.FontColor);
        r = item.GetRun(1).Properties;
        // The w:tab inside the run becomes a tab character ahead of the run's text.
        Assert.Equal("\t2", item.GetRun(1).Text);
        Assert.True(r.SmallCaps && r.Subscript && !r.Superscript && !r.Bold);

        ParaPr boxed = ((ParaWrapper) parser.GetElement(1)).Properties;
        Assert.True(boxed.HasBorder);
        Assert.Null(boxed.BorderLeft);
        Assert.Equal(2, boxed.Justification);
        BorderWrapper top = boxed.BorderTop, bottom = boxed.BorderBottom;
        // Border widths count eighths of a point and spacing counts whole points: sz 12 is 1.5
        // points, giving 150; space 1 gives 100; and red FF0000 becomes 0x0000FF.
        Assert.Equal(new[] { 1, 150, 100, 0x0000FF }, new[] { top.BorderType, top.Thickness, top.Space, top.Color });
        // The double bottom border reads as type 7; sz 4 is half a point, giving 50, and the
        // colour auto gives 0.
        Assert.Equal(new[] { 7, 50, 0, 0 }, new[] { bottom.BorderType, bottom.Thickness, bottom.Space, bottom.Color });

        var table = (TableWrapper) parser.GetElement(2);
        // Grid columns of 2000 and 3000 twips are 100 and 150 points; the table's top border comes
        // from the Grid style, not from the table itself.
        Assert.Equal(new[] { 2, 2, 10000, 15000 }, new[] { table.RowCount, table.ColCount, table.GetColWidth(0), table.GetColWidth(1) });
        Assert.Equal(1, table.Properties.BorderTop.BorderType);
        TableCellWrapper total = table.GetCell(1, 0);
        // The spanning cell is the row's only cell, with span 2 and its own width of 5000 twips,
        // which is 250 points.
        Assert.Equal(1, table.GetRow(1).CellCount);
        Assert.Equal(2, total.Properties.Span);
        Assert.Equal(25000, total.Properties.Width);
        Assert.Equal("Total", total.GetPara(0).GetRun(0).Text);
        // The style's first-row formatting reaches the marked row only, its top-left cell's
        // formatting the marked cell only.
        Assert.True(table.GetCell(0, 0).GetPara(0).GetRun(0).Properties.Bold);
        Assert.False(total.GetPara(0).GetRun(0).Properties.Bold);
        Assert.True(table.GetCell(0, 0).GetPara(0).GetRun(0).Properties.Italic);
        Assert.False(table.GetCell(0, 1).GetPara(0).GetRun(0).Properties.Italic);
        parser.Close();
    }

    [Fact]
    public void RunPropertiesLayerDefaultsStylesAndDirectProperties()
    {
        byte[] docx = Doc(
            "<w:p><w:pPr><w:pStyle w:val=\"Body\"/></w:pPr><w:r><w:t>a</w:t></w:r>"
            + "<w:r><w:rPr><w:rStyle w:val=\"Strong\"/><w:i w:val=\"0\"/><w:sz w:val=\"16\"/></w:rPr><w:t>b</w:t></w:r></w:p>",
            "<w:docDefaults><w:rPrDefault><w:rPr><w:rFonts w:ascii=\"Times\"/><w:sz w:val=\"20\"/></w:rPr></w:rPrDefault></w:docDefaults>"
            + "<w:style w:type=\"paragraph\" w:styleId=\"Base\"><w:pPr><w:jc w:val=\"center\"/></w:pPr><w:rPr><w:i/><w:sz w:val=\"24\"/></w:rPr></w:style>"
            + "<w:style w:type=\"paragraph\" w:styleId=\"Body\"><w:basedOn w:val=\"Base\"/><w:rPr><w:sz w:val=\"28\"/></w:rPr></w:style>"
            + "<w:style w:type=\"character\" w:styleId=\"Strong\"><w:rPr><w:rFonts w:ascii=\"Arial\"/><w:b/></w:rPr></w:style>");
        var parser = Parse(docx);
        var p = (ParaWrapper) parser.GetElement(0);
        // Justification 2, centred, comes from Base through the Body style's basedOn.
        Assert.Equal(2, p.Properties.Justification);

        // docDefaults font, basedOn italic, the paragraph style's size over its parent's.
        RunPr a = p.GetRun(0).Properties;
        Assert.Equal("Times", a.FontName);
        Assert.True(a.Italic && !a.Bold);
        // Sizes are layered: the docDefaults sz 20 is replaced by Base's 24 and then by Body's 28,
        // giving 14 points.
        Assert.Equal(14, a.FontSize);

        // The character style over the paragraph style, direct properties last.
        RunPr b = p.GetRun(1).Properties;
        Assert.Equal("Arial", b.FontName);
        Assert.True(b.Bold && !b.Italic);
        // The direct sz 16 on the run overrides every style and gives 8 points, and the direct w:i
        // with val 0 turns off the italic inherited from Base.
        Assert.Equal(8, b.FontSize);
        parser.Close();
    }

    [Fact]
    public void ParagraphsTakeNestedRunsAndStyleNumbering()
    {
        // The paragraph has no numPr of its own; its numbering comes only from the List style.
        byte[] docx = Doc(
            "<w:p><w:pPr><w:pStyle w:val=\"List\"/></w:pPr><w:r><w:t>a</w:t></w:r>"
            + "<w:hyperlink w:anchor=\"x\"><w:r><w:t>b</w:t></w:r></w:hyperlink>"
            + "<w:ins w:id=\"1\" w:author=\"A\"><w:r><w:t>c</w:t></w:r></w:ins></w:p>",
            "<w:style w:type=\"paragraph\" w:styleId=\"List\"><w:pPr><w:numPr><w:numId w:val=\"1\"/></w:numPr></w:pPr></w:style>",
            "<w:abstractNum w:abstractNumId=\"0\"><w:lvl w:ilvl=\"0\"><w:start w:val=\"3\"/><w:numFmt w:val=\"decimal\"/>"
            + "<w:pPr><w:ind w:left=\"720\" w:hanging=\"360\"/></w:pPr></w:lvl></w:abstractNum>"
            + "<w:num w:numId=\"1\"><w:abstractNumId w:val=\"0\"/></w:num>");
        var p = (ParaWrapper) Parse(docx).GetElement(0);

        // Runs inside the hyperlink and the insertion count as the paragraph's.
        Assert.Equal(new[] { "a", "b", "c" }, new[] { p.GetRun(0).Text, p.GetRun(1).Text, p.GetRun(2).Text });
        // The style's numbering, without a level element, is level 0 of list 1.
        Assert.Equal((1, 0, 3, 3600), (p.NumId, p.NumLvl, p.NumberingLevel.Start, p.Properties.IndentLeft));
    }

    [Fact]
    public void ThemeColoursWinOverHexAndTakeTheirTint()
    {
        byte[] docx = Doc(
            "<w:p><w:pPr><w:pBdr><w:left w:val=\"single\" w:sz=\"8\" w:themeColor=\"accent1\"/></w:pBdr></w:pPr>"
            + "<w:r><w:rPr><w:color w:val=\"000000\" w:themeColor=\"accent1\" w:themeTint=\"99\"/></w:rPr><w:t>a</w:t></w:r>"
            + "<w:r><w:rPr><w:color w:val=\"000000\" w:themeColor=\"background1\"/></w:rPr><w:t>b</w:t></w:r>"
            + "<w:r><w:rPr><w:color w:val=\"000000\" w:themeColor=\"text1\" w:themeTint=\"80\"/></w:rPr><w:t>c</w:t></w:r></w:p>");
        // themeTint is a hex fraction of 255: 99 is 153, or 0.6, so the colour moves 40% of the
        // way to white; 80 is 128, about 0.502, which takes black's lightness of 0 to about 0.498,
        // that is 127 or 7F.
        var parser = Parse(docx);
        var p = (ParaWrapper) parser.GetElement(0);
        // accent1 4F81BD lightened by 40%, as Word shows it (95B3D7).
        Assert.Equal(0xD7B395, p.GetRun(0).Properties.FontColor);
        // background1 goes through the settings' mapping to light1.
        Assert.Equal(0xFFFFFF, p.GetRun(1).Properties.FontColor);
        // A grey keeps its lightness: dark1 000000 at tint 80 is 7F7F7F.
        Assert.Equal(0x7F7F7F, p.GetRun(2).Properties.FontColor);
        // The border's themeColor accent1, with no tint, gives 4F81BD unchanged, stored as
        // 0xBD814F.
        Assert.Equal(0xBD814F, p.Properties.BorderLeft.Color);
        parser.Close();
    }

    [Fact]
    public void ParseOfBytesThatAreNoDocumentFails()
    {
        var parser = new WordProcessingMLParserImpl();
        // Plain ASCII bytes are not a package, so Parse returns false instead of throwing.
        Assert.False(parser.Parse(new Stubs.ComStream(System.Text.Encoding.ASCII.GetBytes("not a document"))));
        // ErrorMessage must hold a real message, not "no error" and not an empty string.
        Assert.NotEqual("no error", parser.ErrorMessage);
        Assert.False(string.IsNullOrEmpty(parser.ErrorMessage));
        parser.Close();
    }
}
