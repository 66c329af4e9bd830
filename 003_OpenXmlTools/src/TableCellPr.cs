/*
 * COM view of table cell formatting: span, the four outer and two inside borders, the SDK's
 * conditional-format mask, and a width with its type kept as a string.
 */
using System.Runtime.InteropServices;
using DocumentFormat.OpenXml;


namespace OpenXmlTools {
    [ComVisible(true)]
    [Guid("C6D37338-01CC-49A0-97D3-9FEAF770DC85")]
    public interface TableCellPr {
        int Span { get; }
        BorderWrapper BorderLeft { get; }
        BorderWrapper BorderRight { get; }
        BorderWrapper BorderTop { get; }
        BorderWrapper BorderBottom { get; }
        BorderWrapper BorderInsideV { get; }
        BorderWrapper BorderInsideH { get; }
        ConditionalMask CNFStyle { get; }
        int Width { get; }
        string WidthType { get; }

    }
}
