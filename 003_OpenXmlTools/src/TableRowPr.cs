/*
 * COM view of row formatting, exposing only the SDK's conditional-format mask.
 */
using System;
using System.Runtime.InteropServices;
using DocumentFormat.OpenXml;

namespace OpenXmlTools
{
    [ComVisible(true)]
    [Guid("A90F198A-EB43-45B7-911A-3D6A8A958B10")]
    public interface TableRowPr
    {
        ConditionalMask CNFStyle { get; }
    }
}
