using System;
using System.Runtime.InteropServices;

namespace OpenXmlTools
{
    /// <summary>
    /// A cell's formula. A cell that shares a formula keeps no text of its own: it points at the
    /// master cell's formula, and its offsets say how far it lies from the master.
    /// </summary>
    [ComVisible(false)]
    public class XFormula
    {
        /// <summary>
        /// A formula written out in the cell at row and col, which is also how a shared formula's
        /// master is stored.
        /// </summary>
        public XFormula(string formula, int row, int col)
        {
            mFormula = formula;
            mRow = row;
            mCol = col;
        }

        /// <summary>
        /// A cell at row and col that shares the master's formula; e.g. a master in B2 and a cell
        /// in C4 give RowOffset 2 and ColOffset 1.
        /// </summary>
        public XFormula(XFormula master, int row, int col)
        {
            mMaster = master;
            mRow = row;
            mCol = col;
        }

        public string Formula { get { return mFormula; } }
        public bool HasMasterFormula { get { return mMaster != null; } }
        public XFormula MasterFormula { get { return mMaster; } }
        public int RowOffset { get { return (mMaster != null) ? mRow - mMaster.mRow : 0; } }
        public int ColOffset { get { return (mMaster != null) ? mCol - mMaster.mCol : 0; } }

        string mFormula = "";
        XFormula mMaster;
        int mRow;
        int mCol;
    }
}
