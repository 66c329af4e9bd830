/*
 * COM view of a table cell as an element that holds paragraphs, read by index up to ParaCount,
 * plus its formatting.
 */
using System.Runtime.InteropServices;
using System;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml;

namespace OpenXmlTools {
    [ComVisible(true)]
    [Guid("3EB4116D-834E-4336-A36B-8424D6170A2E")]
    public interface TableCellWrapper : OpenXmlElementWrapper {
        ParaWrapper GetPara(int i);
        int ParaCount { get; }
        TableCellPr Properties { get; }
    }
}
