/*
 * Base class for property wrappers that carry a cnfStyle conditional mask. CNFStyle stays null
 * until a subclass assigns cnfStyle.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using System.Runtime.InteropServices;


namespace OpenXmlTools.Common
{
	[ComVisible(false)]
    public class StyleableElement : OpenXmlElementCommon
    {
        public StyleableElement() {}

        protected ConditionalMask cnfStyle = null;

        public ConditionalMask CNFStyle
        {
            get { return cnfStyle; }
        }
    }
}
