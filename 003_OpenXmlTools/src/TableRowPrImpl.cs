using System;
using System.Runtime.InteropServices;

using OpenXmlTools.Common;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;

namespace OpenXmlTools
{
	/// <summary>
	/// Row properties; only the cnfStyle mask is read, and CNFStyle stays null for a row
	/// without one.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("6F56C6C7-B2C3-483B-8395-B07674CA82D7")]
	[ComVisible(true)]
	public class TableRowPrImpl: StyleableElement, TableRowPr
	{
		public TableRowPrImpl(CommonPart cp)
		{
			mCommon = cp;
		}

		public void AddRowProperties(TableRowProperties trPr)
		{
			if (trPr == null) {
				return;
			}
			foreach (OpenXmlElement oe in trPr) {
				if (oe.GetType() == typeof(ConditionalFormatStyle)) {
					cnfStyle = new ConditionalMask((ConditionalFormatStyle) oe);
				}
			}
		}
	}
}
