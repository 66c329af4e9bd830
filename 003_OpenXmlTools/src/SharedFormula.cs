using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace OpenXmlTools
{
    /// <summary>
    /// The masters of the shared formulas met so far, by their shared index (the si attribute).
    /// Cells are read in document order, so a master is added before the cells that share it.
    /// </summary>
    [ComVisible(false)]
    public class SharedFormula
    {
        Dictionary<int, XFormula> mMasters = new Dictionary<int, XFormula>();

        /// <summary>
        /// A later master with the same index replaces the earlier one.
        /// </summary>
        public void Add(int index, XFormula master)
        {
            mMasters[index] = master;
        }

        /// <summary>
        /// An unknown index returns null.
        /// </summary>
        public XFormula Get(int index)
        {
            XFormula master;
            if (mMasters.TryGetValue(index, out master))
                return master;
            return null;
        }
    }
}
