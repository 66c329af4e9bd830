/*
 * COM view of a numbering instance, pairing its NumId with an AbstractNumId, the key
 * AbstractNumWrapper also exposes.
 */
using System.Runtime.InteropServices;
using System;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml;

namespace OpenXmlTools {
    [ComVisible(true)]
    [Guid("D5CB4AF7-740B-4958-B33D-F36E90D09921")]
    public interface NumWrapper {
        int NumId { get; }
        int AbstractNumId { get; }
    }
}
