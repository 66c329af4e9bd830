/*
 * Wraps one table cell, building its cell properties and then a paragraph wrapper for each direct
 * paragraph child, with the cell as parent.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

using OpenXmlTools.Common;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;

namespace OpenXmlTools
{
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("0C401414-D3A1-439B-8EC8-193A255986B8")]
	[ComVisible(true)]
	public class TableCellWrapperImpl: ContentElement, TableCellWrapper, OpenXmlElementWrapper
	{
		private TableCell cell;

		private TableCellProperties tcPr;
		private List<ParaWrapperImpl> paras = new List<ParaWrapperImpl>();

		private TableCellPrImpl mTableCellProperties;

		public new string Type {
			get { return TYPE_CELL; }
		}

		public TableCellWrapperImpl(OpenXmlElement e, CommonPart cp, OpenXmlElementWrapper parent)
		{
			mCommon = cp;
			mParent = parent;
			// Any other element type leaves the wrapper empty, with no properties and no
			// paragraphs.
			if (e.GetType() == typeof(TableCell)) {
				cell = (TableCell) e;
				ProcessXml();
			}
		}

		private void ProcessXml()
		{
			// Properties are built before the paragraphs because each paragraph's constructor
			// reads ParentCell.GetProperties() for the conditional mask.
			tcPr = cell.TableCellProperties;
			mTableCellProperties = new TableCellPrImpl(tcPr, mCommon);
			foreach(OpenXmlElement t in cell){
				if (t.GetType() == typeof(Paragraph)) {
					paras.Add(new ParaWrapperImpl(t, mCommon, this));
				}
			}
		}

		/// <summary>
		/// Returns null at or past ParaCount.
		/// </summary>
		public ParaWrapper GetPara(int i)
		{
			if (i >= ParaCount) {
				return null;
			}
			return paras[i];
		}

		public int ParaCount {
			get{ return paras.Count;}
		}

		public TableCellPr Properties {
			get { return mTableCellProperties; }
		}

		public TableCellPrImpl GetProperties()
		{
			return mTableCellProperties;
		}
	}
}
