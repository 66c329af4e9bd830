using System.Runtime.InteropServices;
using System;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml;




namespace OpenXmlTools
{
    /// <summary>
    /// Text of a string cell; HasStyle tells whether formatted runs go with it.
    /// </summary>
    [ComVisible(true)]
    [Guid("FD9C2CCB-25BC-4D28-BC9C-D45BEFAD6795")]
    public interface RichString
    {
        string PlainText { get; }
        bool HasStyle();
    }

    // interface for rich text in String cells
    [ComVisible(true)]
    [Guid("6D44FCAA-7B01-4BAC-8B47-4EA6CEC7670A")]
    public interface RichRun
    {
        string Text { get; }
        RichRunPr Properties { get; }
    }

    // formatting of one rich text run; nothing is read from it yet
    [ComVisible(true)]
    [Guid("5D098480-C37D-43E9-8B2A-62FC22616EF6")]
    public interface RichRunPr
    {
    }
}
