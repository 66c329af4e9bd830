/*
 * COM view of a table row as an element whose cells are read by index up to CellCount.
 */
using System;
using System.Runtime.InteropServices;
using DocumentFormat.OpenXml;

namespace OpenXmlTools
{
    [ComVisible(true)]
    [Guid("335CB215-37BC-4BFF-ACF0-C0F029DB0613")]
    public interface TableRowWrapper : OpenXmlElementWrapper
    {
        TableCellWrapper GetCell(int i);
        int CellCount  { get; }
    }

}
