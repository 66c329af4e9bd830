/*
 * Loads a rectangular block of one worksheet into a grid of cell wrappers. The constructor finds
 * the sheet named after the "]" in the file string and its worksheet part, then SetRange parses
 * the range text into start and end bounds. FillRows wraps the sheet's non-empty rows, widens
 * whole-row or whole-column selections to the used cells and caps the size. BuildCellMap then
 * places each cell at its offset from the start, hands every placed cell the same RangeData, and
 * applies horizontal merges. GetCell and GetRow read the finished grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using OpenXmlTools.Common;
namespace OpenXmlTools
{
	[ComVisible(true), ClassInterface(ClassInterfaceType.None), Guid("CCF1430F-58FD-4011-A009-2C60A64F2C0F")]
	public class ExcelDataImpl: OpenXmlElementCommon, ExcelData
	{
		public int RowCount { get { return mRowCount; } }
		public int ColCount { get { return mColCount; } }
		public ExcelDataImpl(WorkbookPart wbp, CommonPart cp, string file_worksheet,string range,string row_notation, string col_notation)
			: base(cp)
		{
			Sheets sheets = wbp.Workbook.Sheets;
			string id = "";
			foreach (OpenXmlElement element in sheets)
			{
                // The file_worksheet parameter ends with "]" followed by the
                // name of the worksheet.
                Sheet sheet = (Sheet)element;
				// Requiring "]" before the name keeps a sheet named "1" from matching
				// "[Book]Sheet1".
				if (file_worksheet.EndsWith("]"+sheet.Name))
                {
                    id = sheet.Id;
                    break;
                }
			}
			foreach (WorksheetPart wsp in wbp.WorksheetParts)
			{
				if (wbp.GetIdOfPart(wsp) == id)
				{
				    mWorksheet = wsp.Worksheet;
				    break;
				}
			}
			// When no sheet matched, id stays "" and mWorksheet is left unset before SetRange
			// runs.
			SetRange(range, row_notation, col_notation);
		}
		/// <summary>
		/// Rows outside the range are still wrapped, so each cell is filtered here by its offset. A
		/// cell in row 7 with mStartRow 5 lands at map row 2.
		/// </summary>
		private void BuildCellMap()
		{
			mCellMap = new CellWrapperImpl[mRowCount, mColCount];
			RangeData rangeData = new RangeData(mStartRow, mStartCol, mEndRow, mEndCol);
			for( int i=0; i<mRows.Count; i++ )
			{
				for (int j=0; j<mRows[i].CellCount; j++)
				{
					CellWrapper cell = mRows[i].GetCell(j);
					int r = cell.RowIndex - mStartRow;
					int c = cell.ColIndex - mStartCol;
					if( r>=0 && r<mRowCount && c>=0 && c<mColCount )
					{
						mCellMap[r,c] = (CellWrapperImpl)cell;
						mCellMap[r,c].setRangeData( rangeData );
					}
				}
			}
			// Merges are only applied when the range holds more than one cell.
			if( mRowCount>1 || mColCount>1 )
				foreach (OpenXmlElement _element in mWorksheet)
					if (_element.GetType()==typeof(MergeCells))
						MergeSquares((MergeCells)_element);
		}
		private void MergeSquares(MergeCells mergeCells)
		{
			foreach (OpenXmlElement _element in mergeCells)
			{
				if (_element is MergeCell)
				{
					string reference = ((MergeCell)_element).Reference.Value;
					int index=reference.IndexOf(":");
					string first=reference.Substring(0,index);
					string last=reference.Substring(index+1);
					int firstrow=0;
					int firstcol=0;
					int lastrow=0;
					int lastcol=0;
					Utils.ReferenceToIndex(first,out firstrow,out firstcol);
					Utils.ReferenceToIndex(last,out lastrow,out lastcol);
					// Only single-row merges whose first cell lies inside the range are handled.
					// With columns 1 to 5, the merge "B2:D2" gives its first cell a span of 3.
					if (ValidIndex(firstrow,firstcol) && firstrow == lastrow)
					{
						int r = firstrow - mStartRow;
						int c = firstcol - mStartCol;
						int mergesize_h = lastcol-firstcol+1;
						if( mCellMap[r,c] != null )
						{
							// A merge wider than the map, or running past the last column, removes
							// its first cell from the grid instead of spanning it.
							if( mergesize_h > mCellMap.GetLength(1) ||  mEndCol < lastcol)
							{
								mCellMap[r, c] = null;
							}
							else
							{
								mCellMap[r, c].Span = mergesize_h;
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Bounds are inclusive and in sheet coordinates, not map offsets.
		/// </summary>
		private bool ValidIndex(int row,int col)
		{
			return (row>=mStartRow && row<=mEndRow && col>=mStartCol && col<=mEndCol);
		}
		/// <summary>
		/// Takes zero-based offsets within the range. Returns null outside the range and where the
		/// sheet has no cell.
		/// </summary>
		public CellWrapper GetCell(int row, int col)
		{
			if( row>=0 && row<mRowCount && col>=0 && col<mColCount)
				return mCellMap[row,col];
			return null;
		}
		public RowWrapper GetRow(int i)
		{
			return (mRows != null && i>=0 && i<mRows.Count)?mRows[i]:null;
		}
		private void FillRowsUsingRange()
		{
			mRows = new List<RowWrapperImpl>(RowCount);
			SheetData sheetData = (SheetData)Utils.GetFirstOfType(typeof(SheetData), mWorksheet);
			if (sheetData != null)
			{
				foreach (OpenXmlElement _element in sheetData)
				{
					if (_element.GetType() != typeof(Row))
						continue;
					Row row = (Row)_element;
					int rowIndex = (int)row.RowIndex.Value;
					if (rowIndex < mStartRow || rowIndex > mEndRow)
						continue;
					mRows.Add(new RowWrapperImpl(row, mCommon));
				}
			}
		}
		private bool HasCells()
		{
			foreach (RowWrapperImpl row in mRows)
				if (row.CellCount > 0)
					return true;
			return false;
		}

		private void FillRows()
		{
			mRows = new List<RowWrapperImpl>(mRowCount);
			SheetData sheetData = (SheetData)Utils.GetFirstOfType(typeof(SheetData), mWorksheet);
			if (sheetData != null)
			{
				foreach (OpenXmlElement _element in sheetData)
				{
					// Every child of SheetData is wrapped, and only rows holding at least one cell
					// are kept.
					RowWrapperImpl row = new RowWrapperImpl(_element, mCommon);
					if (row.CellCount > 0)
						mRows.Add(row);
				}
			}
			// Column bounds of 0 mean whole rows were chosen. The columns become 1 through the
			// last cell column of the widest row inside the row range.
			if (mStartCol == 0 && mEndCol == 0)
			{
				// Whole Row, fell through "Selected"
				foreach (RowWrapperImpl row in mRows)
				{
					if (row.CellCount > 0 && mEndCol < row.GetCell(row.CellCount - 1).ColIndex)
					{
						if (!(mStartRow == 0 && mEndRow == 0) && (mStartRow > row.RowIndex || row.RowIndex > mEndRow))
							continue;
						mStartCol = 1;
						mEndCol = row.GetCell(row.CellCount - 1).ColIndex;
					}
				}
			}
			// Row bounds of 0 mean whole columns were chosen. The rows become 1 through the last
			// row, in sheet order, that has a cell in the column range.
			if (mStartRow == 0 && mEndRow == 0)
			{
				// Whole Column fell through "Selected"
				foreach (RowWrapperImpl row in mRows)
				{
					for (int i = 0; i < row.CellCount; i++)
					{
						CellWrapper c = row.GetCell(i);
						// The scan of a row stops once its cells pass the last column.
						if (c.ColIndex > mEndCol)
							break;
						if (mStartCol > c.ColIndex || c.ColIndex > mEndCol)
							continue;
						mStartRow = 1;
						mEndRow = row.RowIndex;
						break;
					}
				}
			}
			// Caps the grid at 999 rows and 208 columns. For example, rows 1 to 5000 become 1 to
			// 999.
			mEndRow = Math.Min(mEndRow,mStartRow + 998);
			mEndCol = Math.Min(mEndCol,mStartCol + 207);
			// Counts stay 0 when any bound is still 0 or no row has cells. The map is then 0 by 0,
			// and GetCell returns null everywhere.
			if (mStartRow != 0 && mEndRow != 0 && mStartCol != 0 && mEndCol != 0 && HasCells())
			{
				mRowCount = mEndRow - mStartRow + 1;
				mColCount = mEndCol - mStartCol + 1;
			}
			BuildCellMap();
		}

		private void SetRange(string range, string row_notation, string col_notation)
		{
			// With row notation "R" and column notation "C", "R2C3:R5C7" splits into 6 parts (rows
			// 2 to 5, columns 3 to 7). "R2C3" splits into 3 parts (one cell), "C1:C4" into 4 parts
			// (whole columns 1 to 4) and "C3" into 2 parts.
			string[] result = range.Split(new string[] { row_notation, col_notation, ":" }, StringSplitOptions.None);
            try
            {
				if (result.Length == 6)
				{
					mStartRow = Convert.ToInt32(result[1]);
					mStartCol = Convert.ToInt32(result[2]);
					mEndRow = Convert.ToInt32(result[4]);
					mEndCol = Convert.ToInt32(result[5]);
				}
				else if (result.Length == 3)
				{
					mStartRow = Convert.ToInt32(result[1]);
					mStartCol = Convert.ToInt32(result[2]);
					mEndRow = mStartRow;
					mEndCol = mStartCol;
				}
				else if (result.Length == 4)
				{
					int i = Convert.ToInt32(result[1]);
					int j = Convert.ToInt32(result[3]);
					// A span from 1 past 999, such as "R1:R1048576", zeroes every bound, so
					// FillRows derives both rows and columns from the used cells.
					if (i == 1 && j > 999)
						mStartRow = mStartCol = mEndRow = mEndCol = 0;
					else if (range.StartsWith(col_notation))
					{
                        mStartCol = i;
                        mEndCol = j;
						mStartRow = mEndRow = 0;
                    }
                    else if (range.StartsWith(row_notation))
					{
						mStartRow = i;
                        mEndRow = j;
						mStartCol = mEndCol = 0;
                    }
                }
                else if (result.Length == 2)
                {
                    if (range.StartsWith(col_notation))
					{
						mStartCol = mEndCol = Convert.ToInt32(result[1]);
						mStartRow = mEndRow = 0;
                    }
                    else if (range.StartsWith(row_notation))
					{
						mStartRow = mEndRow = Convert.ToInt32(result[1]);
						mStartCol = mEndCol = 0;
                    }
                }
            }
            catch (Exception)
            { }
            // A parse failure is swallowed, so the bounds keep whatever was set before it, 0 by
            // default, and FillRows still runs.
            FillRows();
        }
        /// <summary>
        /// A bound of 0 marks an unbounded direction until FillRows resolves it.
        /// </summary>
        private int mStartRow;
		private int mStartCol;
		private int mEndRow;
		private int mEndCol;
		private int mRowCount;
		private int mColCount;
		private List<RowWrapperImpl> mRows;
		private Worksheet mWorksheet;
		private CellWrapperImpl[,] mCellMap;
	}
}
