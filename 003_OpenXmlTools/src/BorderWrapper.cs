/*
 * COM view of one border, given as four read-only integers: color, thickness, border type and
 * space.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Drawing;
using DocumentFormat.OpenXml.Wordprocessing;
using System;
using System.Runtime.InteropServices;

namespace OpenXmlTools
{
    [ComVisible(true)]
    [Guid("57AAF3A5-9639-4A37-8590-6F1924D0BE63")]
    public interface BorderWrapper
    {
        int Color { get; }
        int Thickness { get; }
        int BorderType { get; }
        int Space { get; }

    }
}
