/*
 * COM view of one tab stop: its position, a default position, its justification and its leader,
 * each as an integer.
 */
using System.Runtime.InteropServices;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml;

namespace OpenXmlTools {
    [ComVisible(true)]
    [Guid("B052707B-75D8-43E8-8A75-2A984DDE3FF1")]
    public interface TabWrapper {
        int DefaultPos { get; }
        int Position { get; }
        int Justification { get; }
        int TabLeader { get; }

    }
}
