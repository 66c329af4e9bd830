using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using OpenXmlTools.Common;

namespace OpenXmlTools
{
    /// <summary>
    /// The workbook's number formats, cell formats (cellXfs) and fonts; a cell's style index points
    /// into the cell formats, and a cell format's font id into the fonts.
    /// </summary>
    [ComVisible(false)]
    public class SharedStylesheet : OpenXmlElementCommon
    {
        NumFmts mNumFmts = new NumFmts();
        List<CellXf> mCellXfs = new List<CellXf>();
        List<ExcelFont> mFonts = new List<ExcelFont>();
        /// <summary>
        /// Given for a style index with no cellXfs entry: General format, default alignment.
        /// </summary>
        CellXf mDefaultCellXf = new CellXf();

        /// <summary>
        /// A workbook without a styles part keeps only the built-in number formats.
        /// </summary>
        public SharedStylesheet(WorkbookPart wbp, CommonPart cp)
            : base(cp)
        {
            if (wbp.WorkbookStylesPart == null || wbp.WorkbookStylesPart.Stylesheet == null)
                return;
            Stylesheet stylesheet = wbp.WorkbookStylesPart.Stylesheet;
            mNumFmts.Add(stylesheet.NumberingFormats);
            if (stylesheet.CellFormats != null)
            {
                foreach (var x in stylesheet.CellFormats as OpenXmlElement)
                {
                    if (x.GetType() == typeof(CellFormat))
                        mCellXfs.Add(new CellXf((CellFormat)x));
                }
            }
            if (stylesheet.Fonts != null)
            {
                foreach (var x in stylesheet.Fonts as OpenXmlElement)
                {
                    if (x.GetType() == typeof(Font))
                        mFonts.Add(new ExcelFont((Font)x));
                }
            }
        }

        public NumFmts NumberFormats { get { return mNumFmts; } }

        public CellXf GetCellFormat(int i)
        {
            if (i >= 0 && i < mCellXfs.Count)
                return mCellXfs[i];
            return mDefaultCellXf;
        }

        /// <summary>
        /// A font id outside the fonts list gives ExcelFont.DefaultFont.
        /// </summary>
        public ExcelFont GetFontFromCellFormat(int i)
        {
            int fontId = GetCellFormat(i).FontId;
            if (fontId >= 0 && fontId < mFonts.Count)
                return mFonts[fontId];
            return ExcelFont.DefaultFont;
        }
    }
}
