/*
 * COM entry point for word-processing documents: Parse reads from a COM stream and returns a
 * success flag, and ErrorMessage describes a failure. Count and GetElement expose parsed elements
 * by index, with GetType, IsTable and IsPara classifying each one.
 */
using System.Runtime.InteropServices;
using System;
using System.Runtime.InteropServices.ComTypes;
using System.Xml.XPath;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml;

namespace OpenXmlTools {
    [ComVisible(true)]
    [Guid("00DF97B6-D57F-4F56-9B09-4C6C86335701")]
    public interface WordProcessingMLParser {
        int Count { get; }
        OpenXmlElementWrapper GetElement(int i);
        string GetType(int i);
        bool Parse(IStream stream);
        string ErrorMessage { get; }
        void Close();
        bool HasTable();
        bool IsTable(int i);
        bool IsPara(int i);
    }
}
