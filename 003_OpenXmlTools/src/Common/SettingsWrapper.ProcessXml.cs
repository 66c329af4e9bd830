using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using System;


namespace OpenXmlTools.Common
{
    public partial class SettingsWrapper
    {
        /// <summary>
        /// Without a settings part, or without the elements, the mapping stays null and the default
        /// tab stays 720.
        /// </summary>
        private void ProcessXml()
        {
            if (settings == null) return;
            foreach (OpenXmlElement e in settings)
            {
                Type t = e.GetType();
                if (t == typeof(ColorSchemeMapping))
                {
                    clrSchemeMapping = (ColorSchemeMapping) e;
                }
                else if (t == typeof(DefaultTabStop))
                {
                    DefaultTabStop dts = (DefaultTabStop) e;
                    if (dts.Val != null && dts.Val.HasValue)
                    {
                        mTabDefaultPos = dts.Val.Value;
                    }
                }
            }
        }
    }
}
