/*
 * Indexes the numbering definitions part. Abstract numbering definitions are kept by their id, and
 * numbering instances are kept in document order. A numId is resolved by scanning the instances
 * for a match and following its abstractNumId into the dictionary. When the part is absent, both
 * collections stay empty and every lookup returns null.
 */
using System.Collections.Generic;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using System;
using System.Runtime.InteropServices;


namespace OpenXmlTools.Common
{
    //-------------------- class NumberingWrapper --------------------
	// Class to marshal various bits of Numbering Semantics information
    // from the Open XML data
    [ComVisible(false)]
    public class NumberingWrapper : OpenXmlElementCommon
    {
        Numbering numbering;
        /// <summary>
        /// Keyed by the abstractNumId attribute. A later definition with the same id replaces the
        /// earlier one.
        /// </summary>
        private Dictionary<int, AbstractNumWrapper> abstractNumbering = new Dictionary<int,AbstractNumWrapper>();
        private List<NumWrapper> num = new List<NumWrapper>();

        public NumberingWrapper (NumberingDefinitionsPart num, CommonPart cp)
        {
            mCommon = cp;
            this.numbering = num != null ? num.Numbering : null;
            ProcessXml();
        }
        private void ProcessXml() 
        {
            // Null when the package has no numbering part, which leaves both collections empty.
            if (this.numbering == null) return;
            foreach (OpenXmlElement el in this.numbering) 
			{
				Type t = el.GetType();
                if (t == typeof(AbstractNum))
                {
                    // An abstractNum without an abstractNumId attribute throws here, and that ends
                    // the whole constructor.
                    abstractNumbering[((AbstractNum)el).AbstractNumberId.Value] = new AbstractNumWrapperImpl(el);
                }
                else if (t == typeof(NumberingInstance))
                {
                    this.num.Add(new NumWrapperImpl(el));
                }
            }
        }

        /// <summary>
        /// The first instance with a matching numId wins. If that instance names an abstract id
        /// that is not in the dictionary, the indexer throws KeyNotFoundException.
        /// </summary>
        public AbstractNumWrapper GetAbstractNum(int numId)
        {
            foreach (NumWrapper numWrapper in num)
            {
                if (numWrapper.NumId == numId)
                {
                    return abstractNumbering[numWrapper.AbstractNumId];
                }
            }
            return null;
        }

        public NumberingLevelWrapper GetNumberingLevel(int numId, int lvl)
        {
            foreach (NumWrapper numWrapper in num)
            {
                if (numWrapper.NumId == numId)
                {
                	// The lvl value is the position among the abstract definition's Level
                	// children, not the level's own ilvl attribute.
                	return abstractNumbering[numWrapper.AbstractNumId].GetNumberingLevel(lvl);
                }
            }
            return null;
        }
    }
}
