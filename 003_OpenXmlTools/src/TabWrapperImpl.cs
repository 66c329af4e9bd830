using System;
using System.Runtime.InteropServices;

using OpenXmlTools.Common;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;

namespace OpenXmlTools
{
	/// <summary>
	/// One tab stop of a paragraph; positions are in hundredths of a point.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("2CA12C7F-5418-4750-995F-BABCC6E3C684")]
	[ComVisible(true)]
	public class TabWrapperImpl: OpenXmlElementCommon, TabWrapper
	{
		private TabStop mTab;

		/// <summary>
		/// Throws InvalidCastException when the element is not a tab stop.
		/// </summary>
		public TabWrapperImpl(OpenXmlElement e, CommonPart cp)
		{
			mCommon = cp;
			mTab = (TabStop) e;
		}

		public int Position {
			get {
				// Multiplied by 5 like the indents, e.g. 720 gives 3600.
				if (mTab.Position == null) {
					return 0;
				}
				return mTab.Position.Value * 5;
			}
		}

		/// <summary>
		/// The document's default tab interval, the same for every tab.
		/// </summary>
		public int DefaultPos {
			get { return mCommon.Settings.TabDefaultPos * 5; }
		}

		/// <summary>
		/// 0 left, 2 center, 3 right as for paragraphs, 4 decimal, 5 bar; -1 for a cleared tab.
		/// Start and end count as left and right; the list tab gives 0.
		/// </summary>
		public int Justification {
			get {
				if (mTab.Val != null) {
					switch (mTab.Val.Value) {
					case TabStopValues.Clear:
						return -1;
					case TabStopValues.Center:
						return 2;
					case TabStopValues.Right:
					case TabStopValues.End:
						return 3;
					case TabStopValues.Decimal:
						return 4;
					case TabStopValues.Bar:
						return 5;
					}
				}
				return 0;
			}
		}

		/// <summary>
		/// 0 none, 1 dots, 2 hyphens, 3 underscores, 4 heavy, 5 middle dots.
		/// </summary>
		public int TabLeader {
			get {
				if (mTab.Leader != null) {
					switch (mTab.Leader.Value) {
					case TabStopLeaderCharValues.Dot:
						return 1;
					case TabStopLeaderCharValues.Hyphen:
						return 2;
					case TabStopLeaderCharValues.Underscore:
						return 3;
					case TabStopLeaderCharValues.Heavy:
						return 4;
					case TabStopLeaderCharValues.MiddleDot:
						return 5;
					}
				}
				return 0;
			}
		}
	}
}
