/*
 * Prints what WordProcessingMLParserImpl reads from a .docx that is handed over as a ComStream.
 * Each top-level element is cast by IsTable to a TableWrapper or a ParaWrapper. PrintTable reuses
 * PrintPara for every paragraph inside a cell, and Border turns each paragraph border into a text
 * fragment. The parser is closed on the failure path and after the loop alike.
 */
using System;
using System.Linq;
using OpenXmlTools;

partial class Program
{
    /// <summary>
    /// docx FILE: one line per top-level paragraph or table, then its runs or cells. Lengths are
    /// in hundredths of a point, colours are COLORREF values (0xBBGGRR).
    /// </summary>
    static int Docx(string[] args)
    {
        // The host's part: the file as a COM stream.
        var parser = new WordProcessingMLParserImpl();
        // Parse reports failure through its return value and ErrorMessage, not through an
        // exception, so the message is printed here and the parser is still closed.
        if (!parser.Parse(new Stubs.ComStream(args[0])))
        {
            Console.WriteLine("Parse failed: " + parser.ErrorMessage);
            parser.Close();
            return 1;
        }
        for (int i = 0; i < parser.Count; i++)
        {
            Console.Write("[" + i + "] ");
            if (parser.IsTable(i))
                PrintTable((TableWrapper) parser.GetElement(i));
            else
                PrintPara((ParaWrapper) parser.GetElement(i), "");
        }
        parser.Close();
        return 0;
    }

    static void PrintPara(ParaWrapper p, string indent)
    {
        ParaPr pr = p.Properties;
        string line = "Paragraph";
        // Only a non-negative NumId marks a numbered paragraph, and even then NumberingLevel may
        // be null, in which case no start value is printed.
        if (p.NumId >= 0)
            line += " num=" + p.NumId + " lvl=" + p.NumLvl + (p.NumberingLevel != null ? " start=" + p.NumberingLevel.Start : "");
        line += " jc=" + pr.Justification + " ind=" + pr.IndentLeft + "/" + pr.IndentRight + "/" + pr.IndentFirst;
        for (int t = 0; t < pr.TabsCount; t++)
        {
            TabWrapper tab = pr.GetTab(t);
            line += " tab=" + tab.Position + "/" + tab.Justification + "/" + tab.TabLeader;
        }
        line += Border("top", pr.BorderTop) + Border("left", pr.BorderLeft) + Border("bottom", pr.BorderBottom)
            + Border("right", pr.BorderRight) + Border("between", pr.BorderBetween);
        Console.WriteLine(line);
        for (int r = 0; r < p.RunCount; r++)
        {
            RunWrapper run = p.GetRun(r);
            RunPr rp = run.Properties;
            string flags = (rp.Bold ? " b" : "") + (rp.Italic ? " i" : "") + (rp.Underline ? " u" : "")
                + (rp.AllCaps ? " caps" : "") + (rp.SmallCaps ? " smallcaps" : "")
                + (rp.Superscript ? " sup" : "") + (rp.Subscript ? " sub" : "");
            // Tabs in the run text are escaped so that each run stays on one output line. X6 pads
            // the colour to six hex digits, so a run coloured FF8000 in the file prints as
            // 0x0080FF.
            Console.WriteLine(indent + "  \"" + run.Text.Replace("\t", "\\t") + "\"" + flags
                + " font=" + rp.FontName + " size=" + rp.FontSize + " color=0x" + rp.FontColor.ToString("X6"));
        }
    }

    static string Border(string side, BorderWrapper b)
    {
        // A side without a border gives an empty string, so absent sides leave nothing in the
        // paragraph line.
        if (b == null)
            return "";
        return " " + side + "=" + b.BorderType + "/" + b.Thickness + "/0x" + b.Color.ToString("X6") + "/" + b.Space;
    }

    static void PrintTable(TableWrapper t)
    {
        Console.WriteLine("Table " + t.RowCount + "x" + t.ColCount + " widths="
            + string.Join(",", Enumerable.Range(0, t.ColCount).Select(t.GetColWidth)));
        for (int r = 0; r < t.RowCount; r++)
        {
            TableRowWrapper row = t.GetRow(r);
            for (int c = 0; c < row.CellCount; c++)
            {
                TableCellWrapper cell = row.GetCell(c);
                Console.WriteLine("  cell " + r + "," + c + " span=" + cell.Properties.Span
                    + " width=" + cell.Properties.Width + " " + cell.Properties.WidthType);
                for (int p = 0; p < cell.ParaCount; p++)
                {
                    // PrintPara indents only its run lines, so the paragraph line of a cell gets
                    // its indent here.
                    Console.Write("    ");
                    PrintPara(cell.GetPara(p), "    ");
                }
            }
        }
    }
}
