/*
 * Turns theme color slots of an Office document into six-digit hex strings or Windows COLORREF
 * integers. Each lookup first passes the requested slot through the shared settings' ColorMapping,
 * then reads the sRGB hex of the resulting slot from the theme's color scheme. When a tint is
 * given, the color is tinted through RGB before it is packed. Every lookup catches its own
 * exceptions, so a missing theme, a missing element or bad input yields 0 or "000000" rather than
 * an error.
 */
using System;
using System.Xml.XPath;
using System.Runtime.InteropServices;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Drawing;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;

namespace OpenXmlTools.Common
{
    [ComVisible(false)]
    public class ThemeWrapper : OpenXmlElementCommon
    {
        /// <summary>
        /// Null when the constructor gets no ThemePart; every lookup then throws on its first
        /// dereference and returns its default.
        /// </summary>
        Theme theme = null;
        /// <summary>
        /// Set to the message of an exception caught by GetThemeCOLORREF(ThemeColorValues); nothing
        /// here resets it, so it holds the latest such failure.
        /// </summary>
        public string theme_err = "no error";

        /// <summary>
        /// The CommonPart is kept even when tp is null, because the color mapping in each lookup
        /// reads from it.
        /// </summary>
        public ThemeWrapper(ThemePart tp, CommonPart cp)
        {
            this.mCommon = cp;
            if (tp != null)
                theme = tp.Theme;
        }

        /// <summary>
        /// Reorders a six-digit RRGGBB hex string to BBGGRR and parses it, which is the COLORREF
        /// byte order; for example "FF8000" becomes "0080FF", which is 33023. Any other length
        /// gives 0, non-hex digits throw FormatException, and a null string throws on Length.
        /// </summary>
        public static int RGBToCOLORREF(String rgbHex)
        {
            if (rgbHex.Length == 6)
            {
                string r = rgbHex.Substring(0, 2);
                string g = rgbHex.Substring(2, 2);
                string b = rgbHex.Substring(4, 2);
                string bgr = b + g + r;
                return Convert.ToInt32(bgr, 16);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns the slot's COLORREF with an optional tint, a two-digit hex string read as a
        /// fraction of 255.
        /// </summary>
        public int GetThemeCOLORREF(ThemeColorValues color, string themeTint)
        {
            int retVal = 0;
            try
            {
                // For example tint "80" gives 128/255, about 0.50, while "FF" gives exactly 1.0,
                // which counts as no tint.
                double tintValue = (themeTint == null) ?
                    1.0 :
                    (Convert.ToInt32(themeTint, 16) / 255.0);
                if ((themeTint == null) || (tintValue == 1.0))
                {
                    retVal = GetThemeCOLORREF(color);
                }
                else
                {
                    // The tint string itself, not tintValue, goes to AddTint, and BGR supplies the
                    // returned integer.
                    RGB base_rgb = new RGB(GetThemeHex(color));
                    base_rgb.AddTint(themeTint);
                    retVal = base_rgb.BGR();
                }
            }
            catch (Exception)
            {

            }
            // A non-hex tint or any failure in the lookup leaves the result at 0.
            return retVal;
        }

        /// <summary>
        /// Returns the mapped slot's hex value from the color scheme, or "000000" when the slot has
        /// no case here or any part of the path is missing.
        /// </summary>
        public string GetThemeHex(ThemeColorValues color)
        {
            try
            {
                ColorScheme colorScheme = theme.ThemeElements.ColorScheme;
                // The switch tests the mapped slot, not the requested one, so the returned color
                // follows the document's mapping.
                var mapped_color = mCommon.Settings.ColorMapping(color);
                switch (mapped_color)
                {
                    case ThemeColorValues.Accent1:
                        return colorScheme.Accent1Color.RgbColorModelHex.Val.Value;
                    case ThemeColorValues.Accent2:
                        return colorScheme.Accent2Color.RgbColorModelHex.Val.Value;
                    case ThemeColorValues.Accent3:
                        return colorScheme.Accent3Color.RgbColorModelHex.Val.Value;
                    case ThemeColorValues.Accent4:
                        return colorScheme.Accent4Color.RgbColorModelHex.Val.Value;
                    case ThemeColorValues.Accent5:
                        return colorScheme.Accent5Color.RgbColorModelHex.Val.Value;
                    case ThemeColorValues.Accent6:
                        return colorScheme.Accent6Color.RgbColorModelHex.Val.Value;
                    case ThemeColorValues.Light1:
                        return colorScheme.Light1Color.RgbColorModelHex.Val.Value;
                    case ThemeColorValues.Light2:
                        return colorScheme.Light2Color.RgbColorModelHex.Val.Value;
                    case ThemeColorValues.Dark1:
                        return colorScheme.Dark1Color.RgbColorModelHex.Val.Value;
                    case ThemeColorValues.Dark2:
                        return colorScheme.Dark2Color.RgbColorModelHex.Val.Value;
                    case ThemeColorValues.Hyperlink:
                        return colorScheme.Hyperlink.RgbColorModelHex.Val.Value;
                    case ThemeColorValues.FollowedHyperlink:
                        return colorScheme.FollowedHyperlinkColor.RgbColorModelHex.Val.Value;
                }
            }
            catch (Exception)
            {

            }
            return "000000";
        }

        public int GetThemeCOLORREF(uint index)
        {
            try
            {
                ColorScheme colorScheme = theme.ThemeElements.ColorScheme;
            }
            catch (Exception)
            {

            }
            return 0;
        }

        /// <summary>
        /// Same lookup as GetThemeHex, with each hex value packed by RGBToCOLORREF; unmatched slots
        /// give 0, and a caught exception also writes theme_err.
        /// </summary>
        public int GetThemeCOLORREF(ThemeColorValues color)
        {
            try
            {
                ColorScheme colorScheme = theme.ThemeElements.ColorScheme;
                var mapped_color = mCommon.Settings.ColorMapping(color);
                switch (mapped_color)
                {
                    case ThemeColorValues.Accent1:
                        return RGBToCOLORREF(colorScheme.Accent1Color.RgbColorModelHex.Val.Value);
                    case ThemeColorValues.Accent2:
                        return RGBToCOLORREF(colorScheme.Accent2Color.RgbColorModelHex.Val.Value);
                    case ThemeColorValues.Accent3:
                        return RGBToCOLORREF(colorScheme.Accent3Color.RgbColorModelHex.Val.Value);
                    case ThemeColorValues.Accent4:
                        return RGBToCOLORREF(colorScheme.Accent4Color.RgbColorModelHex.Val.Value);
                    case ThemeColorValues.Accent5:
                        return RGBToCOLORREF(colorScheme.Accent5Color.RgbColorModelHex.Val.Value);
                    case ThemeColorValues.Accent6:
                        return RGBToCOLORREF(colorScheme.Accent6Color.RgbColorModelHex.Val.Value);
                    case ThemeColorValues.Light1:
                        return RGBToCOLORREF(colorScheme.Light1Color.RgbColorModelHex.Val.Value);
                    case ThemeColorValues.Light2:
                        return RGBToCOLORREF(colorScheme.Light2Color.RgbColorModelHex.Val.Value);
                    case ThemeColorValues.Dark1:
                        return RGBToCOLORREF(colorScheme.Dark1Color.RgbColorModelHex.Val.Value);
                    case ThemeColorValues.Dark2:
                        return RGBToCOLORREF(colorScheme.Dark2Color.RgbColorModelHex.Val.Value);
                    case ThemeColorValues.Hyperlink:
                        return RGBToCOLORREF(colorScheme.Hyperlink.RgbColorModelHex.Val.Value);
                    case ThemeColorValues.FollowedHyperlink:
                        return RGBToCOLORREF(colorScheme.FollowedHyperlinkColor.RgbColorModelHex.Val.Value);
                }

            }
            catch (Exception ex)
            {
                theme_err = ex.Message;
            }
            return 0;
        }
    }
}
