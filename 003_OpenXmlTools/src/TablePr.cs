/*
 * COM view of table-wide formatting: the four outer borders, the inside vertical and horizontal
 * borders, and an overall width, with each border as a BorderWrapper.
 */
using System.Runtime.InteropServices;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml;

namespace OpenXmlTools
{
    [ComVisible(true)]
    [Guid("F4853476-B613-429B-961D-55FCCF07B904")]
    public interface TablePr
    {
        BorderWrapper BorderLeft { get; }
        BorderWrapper BorderRight { get; }
        BorderWrapper BorderTop { get; }
        BorderWrapper BorderBottom { get; }
        BorderWrapper BorderInsideV { get; }
        BorderWrapper BorderInsideH { get; }
        int Width { get; }

    }
}
