using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

using ExcelFormulaParser;

using DocumentFormat.OpenXml.Packaging;

using OpenXmlTools;
using OpenXmlTools.Common;

namespace OpenXmlTools
{
    //this class is the Factory for ExcelData
    [Guid("4BD7DFC4-8DF7-47DB-80EA-AB005D488E8D")]
    [ComVisible(true), ClassInterface(ClassInterfaceType.None)]
    public class SpreadsheetParserImpl : SpreadsheetParser
    {
        /// <summary>
        /// The last failure of this parser; a successful Parse does not clear it.
        /// </summary>
        public string mError = "NoError ";
        System.IO.Stream mStream = null;
        ExcelDataImpl mData = null;
        SpreadsheetDocument mDoc = null;

        CommonPart common = new CommonPart();
        

        public SpreadsheetParserImpl()
        {

        }

        /// <summary>
        /// The stream and the package are released separately, and each field is nulled so a second
        /// Close does nothing.
        /// </summary>
        public void Close()
        {
            if (mStream != null)
            {
                mStream.Close();
                mStream = null;
            }
            if (mDoc != null)
            {
                mDoc.Close();
                mDoc = null;
            }
        }

        /// <summary>
        /// Returns false when loading fails; ErrorMessage then tells why.
        /// </summary>
        public bool Parse(IStream xml_stream, string file_worksheet,
            string range, string row_notation, string col_notation)
        {
            bool retval = true;
            try
            {
                // A stream and package left open by an earlier Parse are released first.
                Close();
                //
                //load file in memory
                //
                this.mStream = Utils.ConvertComStream(xml_stream);
                // Opened read-only over an in-memory copy, so the COM stream is no longer needed
                // after the conversion.
                this.mDoc = SpreadsheetDocument.Open(mStream, false);

                
                Utils.Log("start spreadsheet parsing");

                WorkbookPart mWorkbookpart = mDoc.WorkbookPart;
                //check that the workbook exists
                var test = mWorkbookpart.Workbook;

                //retrieve shared info: dates start, shared strings, etc.
                
                common.Theme = new ThemeWrapper(mWorkbookpart.ThemePart,common);
                // Shared strings and styles are loaded into the common part before the data is
                // parsed, because cell values and formats are resolved through them.
                common.Strings = new SharedStrings(mWorkbookpart,common);
                common.StyleSheet = new SharedStylesheet(mWorkbookpart,common);

                Utils.Log("parsing data");
                // A failure here or earlier leaves mData null, because the assignment never
                // completes.
                mData = new ExcelDataImpl(mWorkbookpart, common, file_worksheet,
                    range, row_notation, col_notation);               
            }
            catch (Exception  e)
            {
                mError = e.Message;
                retval = false;
            }
            return retval;
        }

        public string ErrorMessage
        {
            get
            {
                return mError;
            }
        }


        public ExcelData Data
        {
            get
            {
                return mData;
            }
        }
    }
}
