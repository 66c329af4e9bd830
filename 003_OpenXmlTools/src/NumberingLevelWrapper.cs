/*
 * COM view of one numbering level, as returned by AbstractNumWrapper.GetNumberingLevel and
 * ParaWrapper.NumberingLevel: start value, format code, justification and the SDK's
 * previous-paragraph properties.
 */
using System.Runtime.InteropServices;
using System;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml;

namespace OpenXmlTools {
    [ComVisible(true)]
    [Guid("F25CF431-5491-448A-B106-71F2496361BB")]
    public interface NumberingLevelWrapper {
        int Start { get; }
        int Format { get; }
        int Justification { get; }
        PreviousParagraphProperties PrevParaProperties { get; }

    }
}
