/*
 * COM view of paragraph formatting: five borders, including the one between paragraphs, a
 * HasBorder flag, justification, three indents, the SDK's numbering properties and tab stops. Tabs
 * are read one at a time through GetTab, with TabsCount as the bound.
 */
using System.Runtime.InteropServices;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml;

namespace OpenXmlTools {
    [ComVisible(true)]
    [Guid("DB364389-8C20-402C-84C3-C4D2A9208D97")]
    public interface ParaPr {
        BorderWrapper BorderLeft { get; }
        BorderWrapper BorderRight { get; }
        BorderWrapper BorderTop { get; }
        BorderWrapper BorderBottom { get; }
        BorderWrapper BorderBetween { get; }
        bool HasBorder { get; }
        int Justification { get; }
        int IndentLeft { get; }
        int IndentRight { get; }
        int IndentFirst { get; }
        NumberingProperties NumberingProperties { get; }
        int TabsCount { get; }
        TabWrapper GetTab(int i);
    }
}
