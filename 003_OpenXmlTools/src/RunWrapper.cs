/*
 * COM view of a run of text, extending the element base with its text, its character formatting
 * and its break positions.
 */
using System.Runtime.InteropServices;
using System;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml;

namespace OpenXmlTools {
    [ComVisible(true)]
    [Guid("ECB22067-B08B-461B-A458-F54FAAE2E236")]
    public interface RunWrapper : OpenXmlElementWrapper {
        string Text { get; }
        RunPr Properties { get; }
        RunBreak Break { get; }

    }
}
