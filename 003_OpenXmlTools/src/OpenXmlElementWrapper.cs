/*
 * Common COM base for document elements, giving a type string and a Parent wrapper; paragraphs,
 * runs, tables, rows and cells extend it.
 */
using System.Runtime.InteropServices;
using System;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml;

namespace OpenXmlTools {
    [ComVisible(true)]
    [Guid("282D257F-7776-4D50-BA3D-1C48012089D0")]
    public interface OpenXmlElementWrapper {
        string Type { get; }
        OpenXmlElementWrapper Parent { get; }
    }
}
