/*
 * COM view of a table: its row and column counts, rows or single cells by index, its formatting,
 * each column's width and an EvenAutoFit flag.
 */
using System.Runtime.InteropServices;
using System;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml;

namespace OpenXmlTools {
    [ComVisible(true)]
    [Guid("98896186-6890-4999-854D-74421187F29E")]
    public interface TableWrapper : OpenXmlElementWrapper {
        int ColCount { get; }
        int RowCount { get; }
        TableRowWrapper GetRow(int i);
        TableCellWrapper GetCell(int i, int j);
        TablePr Properties { get; }
        int GetColWidth(int i);
        bool EvenAutoFit { get; }
    }
}
