/*
 * Base class for all wrappers. It holds the shared CommonPart reference and a per-object
 * diagnostic text buffer. Callers append to that buffer and read it back as a single string
 * through Diagnostic.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using System.Text;
using System.Runtime.InteropServices;


namespace OpenXmlTools.Common
{
    // Class to marshal the overall content of a document
    // This allows for preprocessing prior to traversal to streamline logic

    [ComVisible(false)]
    public class OpenXmlElementCommon
    {
        public OpenXmlElementCommon() {}
        public OpenXmlElementCommon(CommonPart cp) { mCommon = cp; }

        protected CommonPart mCommon;

        public CommonPart Common 
        {
            get { return mCommon; }
            set { mCommon = value; }
        }
        public void DiagnosticAppend(string val)
        {
            mDiagnosticMessage.Append(val);
        }
        public void DiagnosticAppendLine(string val)
        {
            mDiagnosticMessage.AppendLine(val);
        }
        /// <summary>
        /// Built together with the object, so the append methods always have a buffer. Each
        /// instance has its own text.
        /// </summary>
        protected StringBuilder mDiagnosticMessage = new StringBuilder();
        public string Diagnostic 
        {
            get{return mDiagnosticMessage.ToString();}
        }
    }
}
