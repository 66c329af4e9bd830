using System;
using System.Runtime.InteropServices;

using OpenXmlTools.Common;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;

namespace OpenXmlTools
{
	/// <summary>
	/// Collects the resolved run properties; each AddRunProperties call overwrites what earlier
	/// calls set, so callers add sources from lowest to highest priority.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("E2AF66B0-4EB4-4BDC-927C-7DA5A45C0416")]
	[ComVisible(true)]
	public class RunPrImpl: StyleableElement, RunPr
	{
		private bool mBold;
		private bool mItalic;
		private bool mUnderline;
		private bool mAllCaps;
		private bool mSmallCaps;
		private bool mSuperscript;
		private bool mSubscript;
		private string mFontName;
		private int mFontColor;
		/// <summary>
		/// In points; 10 is what Word uses when no source sets a size.
		/// </summary>
		private int mFontSize = 10;

		public RunPrImpl(CommonPart cp)
		{
			mCommon = cp;
		}

		public void AddRunProperties(string styleId)
		{
			AddRunProperties(mCommon.Styles.GetStyle(styleId));
		}

		public void AddRunProperties(OpenXmlElement rPr)
		{
			if (rPr != null) {
				ProcessXml(rPr);
			}
		}

		/// <summary>
		/// Applies the parent chain first and the style's own properties last, so a style overrides
		/// what it inherits.
		/// </summary>
		private void AddRunProperties(StyleWrapper sw)
		{
			if (sw == null) {
				return;
			}
			AddRunProperties(sw.ParentStyleWrapper);
			AddRunProperties((OpenXmlElement) sw.RunProperties);
		}

		/// <summary>
		/// Only direct children are read, and a later element of the same kind replaces the earlier
		/// one.
		/// </summary>
		private void ProcessXml(OpenXmlElement element)
		{
			foreach (OpenXmlElement oe in element) {
				Type t = oe.GetType();
				if (t == typeof(Bold)) {
					mBold = IsOn((OnOffType) oe);
				} else if (t == typeof(Italic)) {
					mItalic = IsOn((OnOffType) oe);
				} else if (t == typeof(Caps)) {
					mAllCaps = IsOn((OnOffType) oe);
				} else if (t == typeof(SmallCaps)) {
					mSmallCaps = IsOn((OnOffType) oe);
				} else if (t == typeof(Underline)) {
					Underline u = (Underline) oe;
					mUnderline = u.Val == null || u.Val.Value != UnderlineValues.None;
				} else if (t == typeof(VerticalTextAlignment)) {
					VerticalTextAlignment v = (VerticalTextAlignment) oe;
					mSuperscript = v.Val != null && v.Val.Value == VerticalPositionValues.Superscript;
					mSubscript = v.Val != null && v.Val.Value == VerticalPositionValues.Subscript;
				} else if (t == typeof(RunFonts)) {
					RunFonts f = (RunFonts) oe;
					// Theme fonts are not resolved: a theme font hides the name set below it.
					if (f.AsciiTheme != null) {
						mFontName = null;
					} else if (f.Ascii != null) {
						mFontName = f.Ascii.Value;
					}
				} else if (t == typeof(Color)) {
					Color c = (Color) oe;
					mFontColor = GetCOLORREF(c.Val, c.ThemeColor, c.ThemeTint, mCommon);
				} else if (t == typeof(FontSize)) {
					try {
						// The size is in half points and is truncated, e.g. 21 gives 10.
						mFontSize = Convert.ToInt32(((FontSize) oe).Val.Value) / 2;
					} catch (Exception){}
				}
			}
		}

		/// <summary>
		/// An on/off element without a val means on.
		/// </summary>
		private static bool IsOn(OnOffType o)
		{
			return o.Val == null || o.Val.Value;
		}

		/// <summary>
		/// A theme colour wins over the hex value; "auto" or a missing colour gives 0, black. The
		/// text and background slots are passed on as the dark and light slots, which is how the
		/// settings' colour mapping reads them.
		/// </summary>
		internal static int GetCOLORREF(StringValue hex, EnumValue<ThemeColorValues> themeColor, StringValue themeTint, CommonPart cp)
		{
			if (themeColor != null && themeColor.HasValue) {
				ThemeColorValues color = themeColor.Value;
				switch (color) {
				case ThemeColorValues.Text1:
					color = ThemeColorValues.Dark1;
					break;
				case ThemeColorValues.Text2:
					color = ThemeColorValues.Dark2;
					break;
				case ThemeColorValues.Background1:
					color = ThemeColorValues.Light1;
					break;
				case ThemeColorValues.Background2:
					color = ThemeColorValues.Light2;
					break;
				}
				return cp.Theme.GetThemeCOLORREF(color, themeTint != null ? themeTint.Value : null);
			}
			try {
				if (hex != null) {
					return ThemeWrapper.RGBToCOLORREF(hex.Value);
				}
			} catch (Exception){}
			return 0;
		}

		public bool Bold {
			get { return mBold; }
		}

		public bool Italic {
			get { return mItalic; }
		}

		public bool Underline {
			get { return mUnderline; }
		}

		public bool AllCaps {
			get { return mAllCaps; }
		}

		public bool SmallCaps {
			get { return mSmallCaps; }
		}

		public bool Superscript {
			get { return mSuperscript; }
		}

		public bool Subscript {
			get { return mSubscript; }
		}

		public string FontName {
			get { return mFontName; }
		}

		public int FontColor {
			get { return mFontColor; }
		}

		public int FontSize {
			get { return mFontSize; }
		}
	}
}
