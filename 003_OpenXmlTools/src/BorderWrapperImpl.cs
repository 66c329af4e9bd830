using System;
using System.Runtime.InteropServices;

using OpenXmlTools.Common;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using BorderType = DocumentFormat.OpenXml.Wordprocessing.BorderType;

namespace OpenXmlTools
{
	/// <summary>
	/// One border of a paragraph, table or cell; lengths are in hundredths of a point.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("02525379-0BD0-4B52-9592-976D3CAD9FCE")]
	[ComVisible(true)]
	public class BorderWrapperImpl: OpenXmlElementCommon, BorderWrapper
	{
		private BorderType mBorder;

		/// <summary>
		/// Throws InvalidCastException when the element is not a border.
		/// </summary>
		public BorderWrapperImpl(OpenXmlElement e, CommonPart cp)
		{
			mCommon = cp;
			mBorder = (BorderType) e;
		}

		public int Color {
			get { return RunPrImpl.GetCOLORREF(mBorder.Color, mBorder.ThemeColor, mBorder.ThemeTint, mCommon); }
		}

		public int Thickness {
			get {
				// The size is in eighths of a point, e.g. 4 gives 50.
				if (mBorder.Size == null) {
					return 0;
				}
				return (int) (mBorder.Size.Value * 25 / 2);
			}
		}

		public int Space {
			get {
				// The space is in points, e.g. 1 gives 100.
				if (mBorder.Space == null) {
					return 0;
				}
				return (int) mBorder.Space.Value * 100;
			}
		}

		/// <summary>
		/// The line style as Word's WdLineStyle numbers it: 0 for no border, 1 single (thick too),
		/// 2 dotted, 3 dashed with small gaps, 4 dashed, 5 dot dash, 6 dot dot dash, 7 double,
		/// 8 triple, 9 to 17 the thin-thick families, 18 wave, 19 double wave, 20 dash dot
		/// stroked, 21 emboss, 22 engrave, 23 outset, 24 inset; -1 for art borders.
		/// </summary>
		public int BorderType {
			get {
				if (mBorder.Val == null) {
					return 0;
				}
				switch (mBorder.Val.Value) {
				case BorderValues.Nil:
				case BorderValues.None:
					return 0;
				case BorderValues.Single:
				case BorderValues.Thick:
					return 1;
				case BorderValues.Dotted:
					return 2;
				case BorderValues.DashSmallGap:
					return 3;
				case BorderValues.Dashed:
					return 4;
				case BorderValues.DotDash:
					return 5;
				case BorderValues.DotDotDash:
					return 6;
				case BorderValues.Double:
					return 7;
				case BorderValues.Triple:
					return 8;
				case BorderValues.ThinThickSmallGap:
					return 9;
				case BorderValues.ThickThinSmallGap:
					return 10;
				case BorderValues.ThinThickThinSmallGap:
					return 11;
				case BorderValues.ThinThickMediumGap:
					return 12;
				case BorderValues.ThickThinMediumGap:
					return 13;
				case BorderValues.ThinThickThinMediumGap:
					return 14;
				case BorderValues.ThinThickLargeGap:
					return 15;
				case BorderValues.ThickThinLargeGap:
					return 16;
				case BorderValues.ThinThickThinLargeGap:
					return 17;
				case BorderValues.Wave:
					return 18;
				case BorderValues.DoubleWave:
					return 19;
				case BorderValues.DashDotStroked:
					return 20;
				case BorderValues.ThreeDEmboss:
					return 21;
				case BorderValues.ThreeDEngrave:
					return 22;
				case BorderValues.Outset:
					return 23;
				case BorderValues.Inset:
					return 24;
				}
				return -1;
			}
		}
	}
}
