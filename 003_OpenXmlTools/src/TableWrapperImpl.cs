/*
 * Wraps one table: it reads the table's style and properties first, then its column grid and rows,
 * and works out the column count. The style id is known before any row is built, because the
 * paragraphs and runs inside read it from their parent table as they are constructed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using OpenXmlTools.Common;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;

namespace OpenXmlTools
{
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("149F017B-EC10-452B-9A27-96AF43E968D7")]
	[ComVisible(true)]
	public class TableWrapperImpl : ContentElement, TableWrapper, OpenXmlElementWrapper
	{
		private int num_col;
		private Table table;
		private TableProperties tblPr;

		private TablePrImpl mTableProperties;
		private string mTableStyleId;
		private bool mEvenAutoFit;
		private List<TableRowWrapperImpl> rows = new List<TableRowWrapperImpl>();
		private List<int> cols = new List<int>();

		public new string Type {
			get { return TYPE_TABLE; }
		}

		public TableWrapperImpl(OpenXmlElement e, CommonPart cp)
			:base(cp)
		{
			if (e.GetType() == typeof(Table)) {
				table = (Table) e;
				ProcessXml();
			}
		}

		private void ProcessXml()
		{
			mTableProperties = new TablePrImpl(mCommon);
			// Only the first TableProperties child is used; without one, the table style's
			// properties are not applied either.
			foreach(OpenXmlElement t in table){
				if (t.GetType() == typeof(TableProperties)) {
					tblPr = (TableProperties) t;
					if(tblPr.TableStyle != null && tblPr.TableStyle.Val != null) {
						mTableStyleId = tblPr.TableStyle.Val.Value;
					}
					mTableProperties.AddTableProperties(mTableStyleId);
					break;
				}
			}
			// Direct properties go after the style so they override it.
			if (tblPr != null) {
				mTableProperties.AddTableProperties(tblPr);
			}

			foreach (OpenXmlElement oe in table){
				Type t = oe.GetType();
				if (t == typeof(TableGrid)) {
					num_col = HandleTableGrid((TableGrid)oe);
				} else if (t == typeof(TableRow)) {
					rows.Add(new TableRowWrapperImpl(oe, mCommon, this));
				}
			}

			// With no grid columns, the widest row decides: rows of 2 and 3 cells give 3.
			if (num_col == 0) {
				foreach (TableRowWrapperImpl tr in rows) {
					num_col = (tr.CellCount > num_col) ? tr.CellCount : num_col;
				}
			}
		}

		public bool EvenAutoFit {
			get { return mEvenAutoFit; }
		}


		/// <summary>
		/// Grid width times 5, e.g. 2000 gives 10000; the result is 0 past the last column.
		/// </summary>
		public int GetColWidth(int i)
		{
			if (i >= cols.Count){
				return 0;
			}
			return cols[i] * 5;
		}

		/// <summary>
		/// Each grid column gets a slot even when its width cannot be read, so that slot stays 0
		/// and the column still counts.
		/// </summary>
		private int HandleTableGrid(TableGrid tableGrid)
		{
			int c = 0;
			foreach (OpenXmlElement t in tableGrid) {
				if (t.GetType() == typeof(GridColumn)) {
					cols.Add(0);
					try {
						cols[c] = Convert.ToInt32(((GridColumn) t).Width.Value);
					} catch (Exception) {}
					c++;
				}
			}
			return c;
		}

		public int ColCount {
			get { return num_col; }
		}

		public int RowCount {
			get { return rows.Count;}
		}

		public TableRowWrapper GetRow(int i)
		{
			if (i >= rows.Count) return null;
			return rows[i];
		}

		/// <summary>
		/// Returns null when the row, or the cell within that row, does not exist.
		/// </summary>
		public TableCellWrapper GetCell(int i, int j)
		{
			TableRowWrapper trw = GetRow(i);
			if (trw == null || j >= trw.CellCount) return null;
			return trw.GetCell(j);
		}


		public TablePr Properties {
			get { return mTableProperties; }
		}

		public TablePrImpl GetProperties()
		{
			return mTableProperties;
		}

		public string StyleId {
			get { return mTableStyleId; }
		}
	}
}
