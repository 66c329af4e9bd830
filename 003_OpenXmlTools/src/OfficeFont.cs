/*
 * Read-only font description that a CellWrapper returns: bold and italic flags, underline as an
 * integer, name, color and size.
 */
using System;
using System.Runtime.InteropServices;

namespace OpenXmlTools
{
    [ComVisible(true)]
    [Guid("CCF80F2D-FDF9-40F8-8441-B93FEEB8D011")]
    public interface OfficeFont
    {
        bool Bold { get; }
        bool Italic { get; }
        int Underline { get; }
        string FontName { get; }
        int FontColor { get; }
        int FontSize { get; }
    }
}
