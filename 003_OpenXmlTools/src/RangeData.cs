/*
 * Immutable holder of one range's inclusive start and end row and column. ExcelDataImpl builds one
 * per grid and shares it with each cell for formula conversion.
 */
namespace OpenXmlTools
{
	public class RangeData
	{
		public int StartRow { get { return mStartRow; } }
		public int StartCol { get { return mStartCol; } }
		public int EndRow { get { return mEndRow; } }
		public int EndCol { get { return mEndCol; } }
		public RangeData(int startRow, int startCol, int endRow, int endCol)
		{
			mStartRow = startRow;
			mStartCol = startCol;
			mEndRow = endRow;
			mEndCol = endCol;
		}
		private int mStartRow;
		private int mStartCol;
		private int mEndRow;
		private int mEndCol;
	}
}
