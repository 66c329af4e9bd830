using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using OpenXmlTools.Common;

namespace OpenXmlTools
{
    /// <summary>
    /// The workbook's shared string table; a cell of type SharedString holds an index into it.
    /// </summary>
    [ComVisible(false)]
    public class SharedStrings : OpenXmlElementCommon
    {
        List<RichStringImpl> mStrings = new List<RichStringImpl>();

        /// <summary>
        /// A workbook without a shared string part gives an empty table.
        /// </summary>
        public SharedStrings(WorkbookPart wbp, CommonPart cp)
            : base(cp)
        {
            if (wbp.SharedStringTablePart == null || wbp.SharedStringTablePart.SharedStringTable == null)
                return;
            foreach (var x in wbp.SharedStringTablePart.SharedStringTable as OpenXmlElement)
            {
                if (x.GetType() == typeof(SharedStringItem))
                    mStrings.Add(new RichStringImpl(x, cp));
            }
        }

        /// <summary>
        /// An index outside the table returns null instead of throwing.
        /// </summary>
        public RichStringImpl GetString(int i)
        {
            if (i >= 0 && i < mStrings.Count)
                return mStrings[i];
            return null;
        }
    }
}
