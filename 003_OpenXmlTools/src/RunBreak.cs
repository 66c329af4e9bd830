/*
 * COM view of the breaks in a run: a count, and each break's position fetched by index.
 */
using System.Runtime.InteropServices;
using System;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml;

namespace OpenXmlTools {
    [ComVisible(true)]
    [Guid("CEFAA173-36D1-4604-BAD6-FBC62409CF92")]
    public interface RunBreak {
        int GetBreakPos(int i);
        int BreaksCount { get; }

    }
}
