/*
 * COM view of a paragraph: its runs by index up to RunCount, its formatting, and its list
 * numbering, given both as a level wrapper and as raw NumId, NumLvl and multi-level type, plus two
 * chunk properties.
 */
using System.Runtime.InteropServices;
using System;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml;

namespace OpenXmlTools {
    [ComVisible(true)]
    [Guid("29439472-4C15-4A31-BB3E-4EA057806C7D")]
    public interface ParaWrapper : OpenXmlElementWrapper {
        RunWrapper GetRun(int i);
        int RunCount { get; }

        NumberingLevelWrapper NumberingLevel { get; }
        int NumId { get; }
        int NumLvl { get; }
        int MultiLevelType { get; }
        ParaPr Properties { get; }
        int ChunkParaCount { get; }
        bool IsChunkFirst { get; }

    }
}
