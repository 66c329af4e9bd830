using System;
using System.Runtime.InteropServices;

using OpenXmlTools.Common;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;

namespace OpenXmlTools
{
	/// <summary>
	/// The cell's own tcPr only; borders and widths from the table or its style are not merged in.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("752E9DDE-57DF-4F5D-A743-A1E091F58F3D")]
	[ComVisible(true)]
	public class TableCellPrImpl: StyleableElement, TableCellPr
	{
		private BorderWrapperImpl mBorderLeft = null;
		private BorderWrapperImpl mBorderRight = null;
		private BorderWrapperImpl mBorderTop = null;
		private BorderWrapperImpl mBorderBottom = null;
		private BorderWrapperImpl mBorderInsideV = null;
		private BorderWrapperImpl mBorderInsideH = null;

		private int mSpan = 1;
		private TableCellWidth mWidth;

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

		/// <summary>
		/// A null tcPr leaves span 1, no borders, no width and a null CNFStyle.
		/// </summary>
		public TableCellPrImpl(TableCellProperties tcPr, CommonPart cp)
		{
			mCommon = cp;
			if (tcPr != null) {
				ProcessXml(tcPr);
			}
		}

		private void ProcessXml(TableCellProperties tcPr)
		{
			foreach (OpenXmlElement oe in tcPr) {
				Type t = oe.GetType();
				if (t == typeof(GridSpan)) {
					GridSpan gs = (GridSpan) oe;
					if (gs.Val != null && gs.Val.HasValue) {
						mSpan = gs.Val.Value;
					}
				} else if (t == typeof(TableCellBorders)) {
					AddBorders((TableCellBorders) oe);
				} else if (t == typeof(TableCellWidth)) {
					mWidth = (TableCellWidth) oe;
				} else if (t == typeof(ConditionalFormatStyle)) {
					cnfStyle = new ConditionalMask((ConditionalFormatStyle) oe);
				}
			}
		}

		private void AddBorders(TableCellBorders borders)
		{
			foreach (OpenXmlElement oe in borders) {
				Type t = oe.GetType();
				// Start and end borders are mapped to left and right; the diagonal borders are not
				// read.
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
		/// Number of grid columns the cell covers; 1 without a gridSpan.
		/// </summary>
		public int Span {
			get { return mSpan; }
		}

		/// <summary>
		/// Read together with WidthType: a dxa width (twips) is multiplied by 5, e.g. 2000 gives
		/// 10000; a pct width stays in fiftieths of a percent, e.g. 2500 is 50%. Without a width,
		/// or with one that does not parse, 0.
		/// </summary>
		public int Width {
			get {
				try {
					if (WidthType == "dxa") {
						return Convert.ToInt32(mWidth.Width.Value) * 5;
					}
					return Convert.ToInt32(mWidth.Width.Value);
				} catch (Exception){}
				return 0;
			}
		}

		/// <summary>
		/// The tcW type as written: "dxa", "pct", "auto" or "nil"; "dxa" when the type is left out,
		/// null when the cell has no width.
		/// </summary>
		public string WidthType {
			get {
				if (mWidth == null) {
					return null;
				}
				if (mWidth.Type == null) {
					return "dxa";
				}
				return mWidth.Type.InnerText;
			}
		}
	}
}
