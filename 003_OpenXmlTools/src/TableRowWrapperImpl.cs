/*
 * Wraps one table row: it gathers the row properties and then wraps each direct cell child in
 * order, passing itself as parent.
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
	[Guid("5D90E886-4887-418B-8017-8FB0D9FE913B")]
	[ComVisible(true)]
	public class TableRowWrapperImpl: ContentElement, TableRowWrapper, OpenXmlElementWrapper
	{
		private TableRow row;
		private List<TableCellWrapperImpl> cells = new List<TableCellWrapperImpl>();

		public new string Type {
			get { return TYPE_ROW; }
		}

		public TableRowWrapperImpl(OpenXmlElement e, CommonPart cp, OpenXmlElementWrapper parent)
		{
			mCommon = cp;
			mParent = parent;
			// Other element types leave the wrapper with no properties and no cells.
			if (typeof(TableRow) == e.GetType()) {
				row = (TableRow) e;
				// Created before ProcessXml so the properties exist when the cells' paragraphs and
				// runs read their row's conditional mask.
				mRowProperties = new TableRowPrImpl(mCommon);
				ProcessXml();
			}
		}

		private void ProcessXml()
		{
			mRowProperties.AddRowProperties(row.TableRowProperties);
			foreach(OpenXmlElement t in row){
				if (t.GetType() == typeof(TableCell)) {
					cells.Add(new TableCellWrapperImpl(t, mCommon, this));
				}
			}
		}

		private TableRowPrImpl mRowProperties;

		public TableRowPr Properties {
			get { return mRowProperties; }
		}

		public TableRowPrImpl GetProperties()
		{
			return mRowProperties;
		}

		/// <summary>
		/// Returns null at or past CellCount.
		/// </summary>
		public TableCellWrapper GetCell(int i)
		{
			if (i >= CellCount) return null;
			return cells[i];
		}

		public int CellCount {
			get { return cells.Count; }
		}
	}
}
