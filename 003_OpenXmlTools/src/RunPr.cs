/*
 * COM view of a word-processing run's character formatting: seven boolean effects, including caps,
 * superscript and subscript, plus font name, color and size. Underline is a bool here, unlike
 * OfficeFont's integer.
 */
using System.Runtime.InteropServices;
using System;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml;


namespace OpenXmlTools {
    [ComVisible(true)]
    [Guid("0E11E0C0-73F3-4222-A55A-85D0C339507F")]
    public interface RunPr {
        bool Bold { get; }
        bool Italic { get; }
        bool Underline { get; }
        bool AllCaps { get; }
        bool SmallCaps { get; }
        bool Superscript { get; }
        bool Subscript { get; }
        string FontName { get; }
        int FontColor { get; }
        int FontSize { get; }

    }
}
