/*
 * COM entry point for spreadsheets: Parse reads a workbook from a COM stream, given a worksheet, a
 * range and row and column notations, and returns a success flag. Data exposes the parsed cells,
 * ErrorMessage describes a failure, and Close ends the session.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System;
using System.Runtime.InteropServices.ComTypes;
using System.Xml.XPath;
using DocumentFormat.OpenXml.Packaging;
using List = System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, string>>;
using Dict = System.Collections.Generic.Dictionary<string, string>;

namespace OpenXmlTools
{
    [ComVisible(true)]
    [Guid("7A62CF17-DFDD-41E5-A1D5-C5BAD4BFBEF1")]
    public interface SpreadsheetParser
    {
        bool Parse(IStream xml_stream, string worksheet, string rnage, string row_notation, string col_notation);
        void Close();

        ExcelData Data { get; }
        string ErrorMessage { get; }
    }

}
