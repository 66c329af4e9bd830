/*
 * COM view of a numbering definition: its AbstractNumId, its multi-level type, and each level
 * fetched by index through GetNumberingLevel.
 */
using System.Runtime.InteropServices;
using System;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml;


namespace OpenXmlTools {
    [ComVisible(true)]
    [Guid("FB1AB828-5034-4832-A4EA-C64C6FAC8963")]
    public interface AbstractNumWrapper
    {
        int AbstractNumId { get; }
        NumberingLevelWrapper GetNumberingLevel(int i);
        int MultiLevelType { get; }
    }

}
