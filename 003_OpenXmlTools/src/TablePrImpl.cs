using System;
using System.Runtime.InteropServices;

using OpenXmlTools.Common;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;

namespace OpenXmlTools
{
	/// <summary>
	/// Collects the resolved table properties; each AddTableProperties call overwrites what
	/// earlier calls set, so the table style goes first and the table's own tblPr last.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("8C4B0716-BB9A-4985-AD45-F893841A4D2F")]
	[ComVisible(true)]
	public class TablePrImpl: StyleableElement, TablePr
	{
		private BorderWrapperImpl mBorderLeft = null;
		private BorderWrapperImpl mBorderRight = null;
		private BorderWrapperImpl mBorderTop = null;
		private BorderWrapperImpl mBorderBottom = null;
		private BorderWrapperImpl mBorderInsideV = null;
		private BorderWrapperImpl mBorderInsideH = null;

		private TableWidth mWidth;

		private bool mApplyFirstRow;
		private bool mApplyLastRow;
		private bool mApplyFirstCol;
		private bool mApplyLastCol;
		private bool mApplyNoHBand;
		private bool mApplyNoVBand;

		public BorderWrapper BorderLeft {
			get { return mBorderLeft; }
		}

		public BorderWrapper BorderRight {
			get { return mBorderRight; }
		}

		public BorderWrapper BorderTop {
			get { return mBorderTop; }
		}

		public BorderWrapper BorderBottom {
			get { return mBorderBottom; }
		}

		public BorderWrapper BorderInsideV {
			get { return mBorderInsideV; }
		}

		public BorderWrapper BorderInsideH {
			get { return mBorderInsideH; }
		}

		public TablePrImpl(CommonPart cp)
		{
			mCommon = cp;
		}

		public void AddTableProperties(string styleId)
		{
			AddTableProperties(mCommon.Styles.GetStyle(styleId));
		}

		public void AddTableProperties(TableProperties tblPr)
		{
			if (tblPr != null) {
				ProcessXml(tblPr);
			}
		}

		/// <summary>
		/// Applies the parent chain first and the style's own table properties last, so a style
		/// overrides what it inherits.
		/// </summary>
		private void AddTableProperties(StyleWrapper sw)
		{
			if (sw == null) {
				return;
			}
			AddTableProperties(sw.ParentStyleWrapper);
			if (sw.TableProperties != null) {
				ProcessXml(sw.TableProperties);
			}
		}

		/// <summary>
		/// Only direct children are read, and a later element of the same kind replaces the earlier
		/// one; borders are replaced one side at a time.
		/// </summary>
		private void ProcessXml(OpenXmlElement element)
		{
			foreach (OpenXmlElement oe in element) {
				Type t = oe.GetType();
				if (t == typeof(TableBorders)) {
					AddBorders((TableBorders) oe);
				} else if (t == typeof(TableWidth)) {
					mWidth = (TableWidth) oe;
				} else if (t == typeof(TableLook)) {
					AddLook((TableLook) oe);
				}
			}
		}

		private void AddBorders(TableBorders borders)
		{
			foreach (OpenXmlElement oe in borders) {
				Type t = oe.GetType();
				// Start and end borders are mapped to left and right, as for paragraphs.
				if (t == typeof (LeftBorder) || t == typeof (StartBorder)) {
					mBorderLeft = new BorderWrapperImpl(oe, mCommon);
				} else if (t == typeof (RightBorder) || t == typeof (EndBorder)) {
					mBorderRight = new BorderWrapperImpl(oe, mCommon);
				} else if (t == typeof (TopBorder)) {
					mBorderTop = new BorderWrapperImpl(oe, mCommon);
				} else if (t == typeof (BottomBorder)) {
					mBorderBottom = new BorderWrapperImpl(oe, mCommon);
				} else if (t == typeof (InsideVerticalBorder)) {
					mBorderInsideV = new BorderWrapperImpl(oe, mCommon);
				} else if (t == typeof (InsideHorizontalBorder)) {
					mBorderInsideH = new BorderWrapperImpl(oe, mCommon);
				}
			}
		}

		/// <summary>
		/// A tblLook replaces all six flags. Each attribute wins when present; otherwise the flag
		/// comes from the hex val that Word 2007 writes alone (0x20 first row, 0x40 last row, 0x80
		/// first column, 0x100 last column, 0x200 no row bands, 0x400 no column bands), e.g. 04A0
		/// gives first row, first column and no column bands.
		/// </summary>
		private void AddLook(TableLook look)
		{
			int val = 0;
			try {
				val = Convert.ToInt32(look.Val.Value, 16);
			} catch (Exception){}
			mApplyFirstRow = LookFlag(look.FirstRow, val, 0x20);
			mApplyLastRow = LookFlag(look.LastRow, val, 0x40);
			mApplyFirstCol = LookFlag(look.FirstColumn, val, 0x80);
			mApplyLastCol = LookFlag(look.LastColumn, val, 0x100);
			mApplyNoHBand = LookFlag(look.NoHorizontalBand, val, 0x200);
			mApplyNoVBand = LookFlag(look.NoVerticalBand, val, 0x400);
		}

		private static bool LookFlag(OnOffValue attr, int val, int bit)
		{
			if (attr != null && attr.HasValue) {
				return attr.Value;
			}
			return (val & bit) != 0;
		}

		/// <summary>
		/// Without a tblLook every flag is false: no first or last row or column formatting, and
		/// banding stays on.
		/// </summary>
		public bool ApplyFirstRow {
			get { return mApplyFirstRow; }
		}

		public bool ApplyLastRow {
			get { return mApplyLastRow; }
		}

		public bool ApplyFirstCol {
			get { return mApplyFirstCol; }
		}

		public bool ApplyLastCol {
			get { return mApplyLastCol; }
		}

		public bool ApplyNoHBand {
			get { return mApplyNoHBand; }
		}

		public bool ApplyNoVBand {
			get { return mApplyNoVBand; }
		}

		public int Width {
			get {
				try {
					// Only a width in twips (type dxa, or no type) is given, multiplied by 5, e.g.
					// 9000 gives 45000. Auto, nil, percentage or unparsable widths give 0.
					if (mWidth.Type == null || mWidth.Type.Value == TableWidthUnitValues.Dxa) {
						return Convert.ToInt32(mWidth.Width.Value) * 5;
					}
				} catch (Exception){}
				return 0;
			}
		}
	}
}
