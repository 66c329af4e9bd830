/*
 * Wraps the document settings element, which is null when the package has no settings part. The
 * constructor stores the element and runs ProcessXml. TabDefaultPos then reports the default tab
 * stop, and ColorMapping translates a theme color slot through clrSchemeMapping. A missing
 * mapping, or a color the switch does not cover, leaves the color unchanged.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using System;
using System.Runtime.InteropServices;


namespace OpenXmlTools.Common
{
	// Class to marshal various bits of semantics information
    // from the Open XML data

    [ComVisible(false)]
    public partial class SettingsWrapper : OpenXmlElementCommon
    {
        Settings settings;
        public SettingsWrapper (DocumentSettingsPart sp, CommonPart cp) 
        {
            mCommon = cp;
            this.settings = sp != null ? sp.Settings : null;
            ProcessXml();
        }

        ColorSchemeMapping clrSchemeMapping;
        /// <summary>
        /// 720 twips is 720/1440, which is half an inch.
        /// </summary>
        short mTabDefaultPos = 720; // DefaultTabStop setting. Default is 720/1440inch
        public int TabDefaultPos { get {return mTabDefaultPos;} }
        /// <summary>
        /// The dark slots map through the Text entries and the light slots through the Background
        /// entries. If clrSchemeMapping or the needed entry is null, the catch swallows the
        /// exception and the input color comes back.
        /// </summary>
        public ThemeColorValues ColorMapping(ThemeColorValues color)
        {
            try 
            {
                switch (color)
                {
                    case ThemeColorValues.Accent1: return (ThemeColorValues) clrSchemeMapping.Accent1.Value;
                    case ThemeColorValues.Accent2: return (ThemeColorValues) clrSchemeMapping.Accent2.Value;
                    case ThemeColorValues.Accent3: return (ThemeColorValues) clrSchemeMapping.Accent3.Value;
                    case ThemeColorValues.Accent4: return (ThemeColorValues) clrSchemeMapping.Accent4.Value;
                    case ThemeColorValues.Accent5: return (ThemeColorValues) clrSchemeMapping.Accent5.Value;
                    case ThemeColorValues.Accent6: return (ThemeColorValues) clrSchemeMapping.Accent6.Value;
                    case ThemeColorValues.Dark1: return (ThemeColorValues) clrSchemeMapping.Text1.Value;
                    case ThemeColorValues.Dark2: return (ThemeColorValues) clrSchemeMapping.Text2.Value;
                    case ThemeColorValues.Light1: return (ThemeColorValues) clrSchemeMapping.Background1.Value;
                    case ThemeColorValues.Light2: return (ThemeColorValues) clrSchemeMapping.Background2.Value;
                }
            } catch (Exception) { }
            return color;
        }
    }
}
