/*
 * Holds the document-wide pieces that every element wrapper reaches through its Common reference:
 * the theme, numbering, styles and settings wrappers, plus a stylesheet, shared strings and a
 * shared formula. The parser assigns Theme, Numbering, Styles and Settings before it walks the
 * body, so wrappers built during that walk can look them up. Every field except the shared formula
 * stays null until a setter assigns it.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using System.Runtime.InteropServices;


namespace OpenXmlTools.Common
{
    // Class to marshal various bits of semantics information
    // from the Open XML data

    ///
    /// Parts of the open xml document that are shared
    ///
    [ComVisible(false)]
    public class CommonPart
    {
        public CommonPart() { }
        private ThemeWrapper theme = null;
        private NumberingWrapper numbering = null;
        private StylesWrapper styles = null;
        private SettingsWrapper settings = null;
        private SharedStylesheet stylesheet;
        private SharedStrings sharedStrings;
        /// <summary>
        /// Created together with this object and has no setter, so callers can never get null from
        /// SharedFormula.
        /// </summary>
        private SharedFormula mSharedFormula = new SharedFormula();

        public SharedStylesheet StyleSheet
        {
            get { return this.stylesheet; }
            set { this.stylesheet = value; }
        }
        public SharedStrings Strings
        {

            get { return this.sharedStrings; }
            set { this.sharedStrings = value; }
        }

        public SharedFormula SharedFormula
        {
            get{return mSharedFormula;}
        }

        public StylesWrapper Styles 
        {
            get { return this.styles; }
            set { this.styles = value; }
        }
        public ThemeWrapper Theme 
        {
            get { return this.theme; }
            set { this.theme = value; }
        }
        public NumberingWrapper Numbering 
        {
            get { return this.numbering; }
            set { this.numbering = value; }
        }
        public SettingsWrapper Settings
        {
            get { return this.settings; }
            set { this.settings = value; }
        }
    }
}
