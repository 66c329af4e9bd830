/*
 * Parses and caches spreadsheet number-format codes, and wraps Open XML spreadsheet elements
 * (fonts, cell formats, cell styles, rich-text runs, rows) in small read-only objects. NumFmts
 * starts with a table of built-in format codes keyed by id, and Add overlays codes read from a
 * stylesheet. The first query for an id splits its code into up to four sections, plus the
 * bracketed modifiers in front of or after each section, and stores the three results in parallel
 * dictionaries. Those results are never refreshed, so custom codes must be added before an id is
 * first queried. The wrapper classes copy attribute values once in their constructors;
 * RowWrapperImpl builds one CellWrapperImpl per Cell child, optionally limited to a column range.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;

namespace OpenXmlTools
{
    /// <summary>
    /// Holds raw format codes by id and answers questions about them (sections, modifiers, unit
    /// symbol, language info, date detection) through the lazily filled parse cache in
    /// GetFromSections.
    /// </summary>
    [ComVisible(false)]
    public class NumFmts
    {
        /// <summary>
        /// Only the listed built-in ids are filled; the gaps (5–8, 23–36, 41–44) stay absent, so
        /// queries for them return null or empty results unless Add supplies a code.
        /// </summary>
        public NumFmts()
        {
            mFormatCodes[0] = "General";
            mFormatCodes[1] = "0";
            mFormatCodes[2] = "0.00";
            mFormatCodes[3] = "#,##0";
            mFormatCodes[4] = "#,##0.00";
            mFormatCodes[9] = "0%";
            mFormatCodes[10] = "0.00%";
            mFormatCodes[11] = "0.00E+00";
            mFormatCodes[12] = "# ?/?";
            mFormatCodes[13] = "# ??/??";
            mFormatCodes[14] = "mm-dd-yy";
            mFormatCodes[15] = "d-mmm-yy";
            mFormatCodes[16] = "d-mmm";
            mFormatCodes[17] = "mmm-yy";
            mFormatCodes[18] = "h:mm AM/PM";
            mFormatCodes[19] = "h:mm:ss AM/PM";
            mFormatCodes[20] = "h:mm";
            mFormatCodes[21] = "h:mm:ss";
            mFormatCodes[22] = "m/d/yy h:mm";
            mFormatCodes[37] = "#,##0 ;(#,##0)";
            mFormatCodes[38] = "#,##0 ;[Red](#,##0)";
            mFormatCodes[39] = "#,##0.00;(#,##0.00)";
            mFormatCodes[40] = "#,##0.00;[Red](#,##0.00)";
            mFormatCodes[45] = "mm:ss";
            mFormatCodes[46] = "[h]:mm:ss";
            mFormatCodes[47] = "mmss.0";
            mFormatCodes[48] = "##0.0E+0";
            mFormatCodes[49] = "@";
        }

        /// <summary>
        /// Returns a four-slot array whose unused slots are null, or null when the id has no code.
        /// Escape markers and modifiers are already stripped, but quoted literals keep their quote
        /// characters.
        /// </summary>
        public string[] GetSections(uint numFmtId)
        {
            return GetFromSections(numFmtId, FORMATCODE_FORMAT);
        }

        /// <summary>
        /// Each slot holds every bracketed modifier found before any format character of that
        /// section, concatenated, or "" when there is none.
        /// </summary>
        public string[] GetFrontModifier(uint numFmtId)
        {
            return GetFromSections(numFmtId, FORMATCODE_FRONT_MODIFIER);
        }

        /// <summary>
        /// Each slot holds the bracketed modifiers that appear after format characters of that
        /// section, or "".
        /// </summary>
        public string[] GetEndModifier(uint numFmtId)
        {
            return GetFromSections(numFmtId, FORMATCODE_END_MODIFIER);
        }

        /// <summary>
        /// Counts the non-null slots, e.g. "#,##0.00;(#,##0.00)" gives 2 and an unknown id gives 0.
        /// </summary>
        public int SectionsCount(uint numFmtId)
        {
            int result = 0;
            string[] fs = GetSections(numFmtId);
            for (int i = 0; fs != null && i < fs.Length; i++)
            {
                if (fs[i] != null)
                    result++;
            }
            return result;
        }

        /// <summary>
        /// Returns the text between "[$" and the first following '-', or the first ']' when there
        /// is no '-', e.g. "[$kg]" gives "kg" and "[$abc-def]" gives "abc". When neither is found
        /// symend is -1, the length is negative and "" is returned.
        /// </summary>
        string ExtractUnitSymbolFromModifier(string modifier)
        {
            string sym = "";
            int symstart = modifier.IndexOf("[$");
            if (symstart == -1)
                return sym;
            symstart += 2;
            int symend = modifier.IndexOf("-", symstart);
            if (symend == -1)
                symend = modifier.IndexOf("]", symstart);
            int length = symend - symstart;
            if (symstart >= 0 && length > 0)
                return modifier.Substring(symstart, length);
            return sym;
        }

        /// <summary>
        /// Returns the text between the '-' that follows "[$" and the next ']', e.g. "[$abc-def]"
        /// gives "def"; any missing delimiter gives "".
        /// </summary>
        string ExtractLanguageInfoFromModifier(string modifier)
        {
            string info = "";
            int symstart = modifier.IndexOf("[$");
            if (symstart == -1)
                return info;
            symstart = modifier.IndexOf("-", symstart);
            if (symstart == -1)
                return info;
            int symend = modifier.IndexOf("]", symstart);
            if (symend == -1)
                return info;
            return modifier.Substring(symstart + 1, symend - symstart - 1);
        }

        /// <summary>
        /// Only the first section's front modifier is read. An unknown id makes GetFrontModifier
        /// return null, and indexing that throws the NullReferenceException that is turned into "".
        /// </summary>
        public string GetLanguageInfo(uint numFmtId)
        {
            try
            {
                return ExtractLanguageInfoFromModifier(GetFrontModifier(numFmtId)[0]);
            }
            catch (NullReferenceException)
            {
                return "";
            }
        }

        /// <summary>
        /// The out value pos is 1 when the symbol stands before the number and 2 when it follows
        /// it. Checks run in this order: index above 3, missing section, a percent sign at the end
        /// or start, then a "[$…]" symbol in the front modifier and then in the end modifier, then
        /// a quoted literal at the start or end of the section.
        /// </summary>
        public string GetUnitSymbol(uint numFmtId, int index, out int pos)
        {
            string result = "";
            pos = 1;
            if (index > 3)
                return result;
            string section;
            try
            {
                section = GetSections(numFmtId)[index];
            }
            catch (NullReferenceException)
            {
                return result;
            }
            if (section == null)
                return result;
            // A trailing percent, as in built-in "0.00%", returns "%" with pos 2; a leading
            // percent keeps pos 1.
            if (section.EndsWith("%"))
            {
                pos = 2;
                return "%";
            }
            if (section.StartsWith("%"))
            {
                return "%";
            }
            try
            {
                string[] frntMod = GetFrontModifier(numFmtId);
                string[] endMod = GetEndModifier(numFmtId);
                string[] modifiers = new string[2] { frntMod[index], endMod[index] };
                // The positions line up with modifiers, so a symbol found in the front modifier
                // reports 1 and one found in the end modifier reports 2.
                int[] positions = new int[2] { 1, 2 };
                for (int i = 0; i < modifiers.Length; i++)
                {
                    if (modifiers[i] != "")
                    {
                        string sym = ExtractUnitSymbolFromModifier(modifiers[i]);
                        if (sym != "")
                        {
                            pos = positions[i];
                            return sym;
                        }
                    }
                }
                if (section != "")
                {
                    // Leading literal: the section "$"0.00 (with its quotes) finds its closing
                    // quote at index 2 and returns "$" with pos 1.
                    if (section.StartsWith("\"") && section.IndexOf('"', 1) != -1)
                        return section.Substring(1, section.IndexOf('"', 1) - 1);
                    // Trailing literal: for 0.0" kg" (length 8) the last quote before the final
                    // one is at index 3, so Substring(4, 3) returns " kg" with pos 2.
                    if (section.EndsWith("\""))
                    {
                        int starttok = section.Substring(0, section.Length - 1).LastIndexOf('"');
                        if (starttok > -1)
                        {
                            pos = 2;
                            return section.Substring(starttok + 1, section.Length - starttok - 2);
                        }
                    }
                }
            }
            catch (System.ArgumentOutOfRangeException) { }
            catch (NullReferenceException) { }
            return result;
        }

        /// <summary>
        /// Selector values for GetFromSections, choosing which of the three parallel cache
        /// dictionaries is returned.
        /// </summary>
        const int FORMATCODE_FORMAT = 0;
        const int FORMATCODE_FRONT_MODIFIER = 1;
        const int FORMATCODE_END_MODIFIER = 2;

        /// <summary>
        /// On a miss the code is parsed once and all three arrays are added together, then the
        /// method calls itself so the cache branch returns the requested one.
        /// </summary>
        string[] GetFromSections(uint numFmtId, int flag)
        {
            // The three dictionaries are only ever filled together, so a key in mParsedFormatCodes
            // guarantees entries in the other two.
            if (mParsedFormatCodes.ContainsKey(numFmtId))
            {
                if (flag == FORMATCODE_FORMAT)
                    return mParsedFormatCodes[numFmtId];
                if (flag == FORMATCODE_FRONT_MODIFIER)
                    return mFrontModifiers[numFmtId];
                if (flag == FORMATCODE_END_MODIFIER)
                    return mEndModifiers[numFmtId];
                return null;
            }
            if (!mFormatCodes.ContainsKey(numFmtId))
                return null;

            string target = mFormatCodes[numFmtId];
            // Id 14 is replaced by the current UI culture's short date pattern, e.g. "M/d/yyyy";
            // since the result is cached, a later culture change is not reflected for this
            // instance.
            if (numFmtId == 14)
            {
                target = CultureInfo.CurrentUICulture.DateTimeFormat.ShortDatePattern;
            }
            // While instr is true, characters, including the quotes themselves, are copied as they
            // are, and ';', '[' and escapes are not interpreted.
            bool instr = false;
            string[] parsed_codes = new string[4];
            string[] front_modifiers = new string[4] { "", "", "", "" };
            string[] end_modifiers = new string[4] { "", "", "", "" };
            int counter = 0;
            StringBuilder code_sbuilder = new StringBuilder("");

            for (int i = 0; i < target.Length; i++)
            {
                char c = target[i];
                code_sbuilder.Append(c);
                if (c == '"' && !instr)
                {
                    instr = true;
                    continue;
                }
                if (!instr)
                {
                    // A backslash or '*' drops itself and keeps the next character; '_' drops
                    // both. E.g. "#,##0_);(#,##0)" gives the sections "#,##0" and "(#,##0)".
                    if (c == '\\' || c == '_' || c == '*')
                    {
                        if (i + 1 < target.Length)
                        {
                            ++i;
                            code_sbuilder.Remove(code_sbuilder.Length - 1, 1);
                            if (c == '\\' || c == '*')
                                code_sbuilder.Append(target[i]);
                        }
                    }
                    else if (c == ';')
                    {
                        // The separator is removed from the builder before the section is stored,
                        // and counter moves on to the next slot.
                        code_sbuilder.Remove(code_sbuilder.Length - 1, 1);
                        parsed_codes[counter++] = code_sbuilder.ToString();
                        code_sbuilder.Clear();
                    }
                    else if (c == '[')
                    {
                        // The whole bracket, including its brackets, is routed by position. In
                        // built-in 38, "#,##0 ;[Red](#,##0)", the second section gets front
                        // modifier "[Red]" and text "(#,##0)". i jumps to the ']' so its contents
                        // are not parsed.
                        code_sbuilder.Remove(code_sbuilder.Length - 1, 1);
                        int end = target.IndexOf(']', i);
                        string modifier = target.Substring(i, end - i + 1);
                        if (code_sbuilder.Length > 0)
                            end_modifiers[counter] += modifier;
                        else
                            front_modifiers[counter] += modifier;
                        i = end;
                    }
                    else if (c == 'E' || c == 'e')
                    {
                        // An exponent marker followed by a sign is removed along with the sign, so
                        // built-in 11, "0.00E+00", becomes the section "0.0000". An 'E' without a
                        // sign is kept.
                        if (i + 1 < target.Length)
                        {
                            if (target[i + 1] == '-' ||
                                target[i + 1] == '+')
                            {
                                code_sbuilder.Remove(code_sbuilder.Length - 1, 1);
                                i++;
                            }
                        }
                    }
                }
                // Reached only while instr was already true, because the opening quote continues
                // above, so this quote closes the literal.
                if (c == '"' && instr)
                {
                    instr = false;
                    continue;
                }
            }
            // The last section has no trailing ';', so it is stored here from whatever the builder
            // holds.
            parsed_codes[counter] = code_sbuilder.ToString();

            mParsedFormatCodes.Add(numFmtId, parsed_codes);
            mFrontModifiers.Add(numFmtId, front_modifiers);
            mEndModifiers.Add(numFmtId, end_modifiers);
            return GetFromSections(numFmtId, flag);
        }

        /// <summary>
        /// Ids 14–17 are dates without parsing. Otherwise the first section is scanned outside
        /// quotes: until a character from "mMdDyY" appears, any character outside the neutral set
        /// makes the result false, and after one appears the rest is not checked. E.g. "[h]:mm:ss"
        /// has section ":mm:ss", so ':' passes and 'm' gives true.
        /// </summary>
        public bool IsDateFormat(uint numFmtId)
        {
            if (numFmtId >= 14 && numFmtId <= 17)
                return true;
            string[] fs = GetSections(numFmtId);
            string target = fs == null ? null : fs[0];
            bool result = false;
            if (target != null)
            {
                bool instr = false;
                string classicCodes = "$-+/():!^&'~{}<>= .";
                string dateAndTimeCodes = "mMdDyY";
                for (int i = 0; i < target.Length; i++)
                {
                    char c = target[i];
                    if (c == '"' && !instr)
                    {
                        instr = true;
                        continue;
                    }
                    if (!instr)
                    {
                        // The character after an escape marker is skipped. A marker that is the
                        // last character falls through and is tested itself, which gives false
                        // unless a date letter was already seen.
                        if (c == '\\' || c == '_' || c == '*')
                        {
                            if (i + 1 < target.Length)
                            {
                                ++i;
                                continue;
                            }
                        }
                        if (!result)
                        {
                            result = dateAndTimeCodes.IndexOf(c) >= 0;
                        }
                        if (!result && classicCodes.IndexOf(c) < 0)
                            return false;
                    }
                    if (c == '"' && instr)
                    {
                        instr = false;
                        continue;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Only direct NumberingFormat children are taken; other child types are ignored.
        /// </summary>
        public void Add(NumberingFormats numFmts)
        {
            if (numFmts == null)
                return;
            foreach (var x in numFmts as OpenXmlElement)
            {
                if (x.GetType() == typeof(NumberingFormat))
                    Add((NumberingFormat)x);
            }
        }

        /// <summary>
        /// Both attributes must be present. An existing id, including a built-in one, is
        /// overwritten, but any cached parse for that id stays in use.
        /// </summary>
        public void Add(NumberingFormat numFmt)
        {
            if (numFmt != null && numFmt.FormatCode != null && numFmt.NumberFormatId != null)
                mFormatCodes[numFmt.NumberFormatId.Value] = numFmt.FormatCode.Value;
        }

        /// <summary>
        /// Raw format codes by id, filled by the constructor and Add.
        /// </summary>
        Dictionary<uint, string> mFormatCodes = new Dictionary<uint, string>();
        /// <summary>
        /// Parsed sections by id, four slots each; filled only by GetFromSections.
        /// </summary>
        Dictionary<uint, string[]> mParsedFormatCodes = new Dictionary<uint, string[]>();
        Dictionary<uint, string[]> mFrontModifiers = new Dictionary<uint, string[]>();
        Dictionary<uint, string[]> mEndModifiers = new Dictionary<uint, string[]>();

        public const int SYSTEM_LONG_DATE = 63488;
        public const int SYSTEM_SHORT_DATE = 62464;

        public string Format(uint numFmtId, string input)
        {
            string result = input;
            var format = mFormatCodes[numFmtId];
            return result;
        }

    }

    /// <summary>
    /// Immutable snapshot of a spreadsheet Font element, exposed through the OfficeFont interface
    /// with simple integer values.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.None), Guid("53F62D0A-5B51-4D84-AB4B-D1831D139265")]
    public class ExcelFont : OfficeFont
    {
        UnderlineValues mUnderline = UnderlineValues.None;
        bool mBold;
        bool mItalic;
        /// <summary>
        /// Defaults used when the Font element omits a name or size, or when no Font is given.
        /// </summary>
        string mFontName = "Times New Roman";
        double mFontSize = 12;
        FontSchemeValues mFontScheme;
        string mRGB = "";
        int mScheme = -1;

        public static ExcelFont DefaultFont
        {
            get { return mDefaultFont; }
        }

        /// <summary>
        /// Built by the parameterless constructor, so it carries only the field defaults.
        /// </summary>
        static ExcelFont mDefaultFont = new ExcelFont();

        public ExcelFont()
        {
        }

        public ExcelFont(Font font)
        {
            if (font != null)
            {
                // A bold or italic element with no val attribute counts as on; only an explicit
                // val can turn it off.
                if (font.Bold != null)
                    mBold = font.Bold.Val == null ? true : font.Bold.Val.Value;
                if (font.Italic != null)
                    mItalic = font.Italic.Val == null ? true : font.Italic.Val.Value;
                // An underline element without val means a single underline.
                if (font.Underline != null)
                {
                    mUnderline = UnderlineValues.Single;
                    if (font.Underline.Val != null)
                        mUnderline = font.Underline.Val.Value;
                }
                if (font.FontName != null)
                    mFontName = font.FontName.Val.Value;
                if (font.FontScheme != null)
                    mFontScheme = font.FontScheme.Val.Value;
                if (font.FontSize != null)
                    mFontSize = font.FontSize.Val.Value;
                if (font.Color != null)
                {
                    if (font.Color.Rgb != null)
                        mRGB = font.Color.Rgb.Value;
                    // The theme index is stored in mScheme and the RGB string in mRGB; both may be
                    // set.
                    if (font.Color.Theme != null)
                        mScheme = (int) font.Color.Theme.Value;
                }
            }
        }

        public bool Bold { get { return mBold; } }
        public bool Italic { get { return mItalic; } }
        /// <summary>
        /// Plain and accounting variants map to the same count: 0 none, 1 single, 2 double; any
        /// other value reports 0.
        /// </summary>
        public int Underline
        {
            get {
                switch (mUnderline)
                {
                    case UnderlineValues.None: return 0;
                    case UnderlineValues.Single:
                    case UnderlineValues.SingleAccounting:
                        return 1;
                    case UnderlineValues.Double:
                    case UnderlineValues.DoubleAccounting:
                        return 2;
                    default: return 0;
                }
            }
        }
        public string FontName { get { return mFontName; } }
        /// <summary>
        /// The size is truncated, so 10.5 reports 10.
        /// </summary>
        public int FontSize { get { return (int) mFontSize; } }
        /// <summary>
        /// Uses the last six characters of the stored RGB string, e.g. "FF336699" gives "336699",
        /// passed to Common.ThemeWrapper.RGBToCOLORREF. A color given only by theme index reports
        /// 0.
        /// </summary>
        public int FontColor {
            get
            {
                if (mRGB != "")
                {
                    var x = mRGB.Substring(mRGB.Length - 6);
                    return Common.ThemeWrapper.RGBToCOLORREF(x);
                }
                return 0;
            }
        }
    }

    /// <summary>
    /// Snapshot of a cellXfs CellFormat, keeping the number format, font and alignment only where
    /// their apply flags allow.
    /// </summary>
    [ComVisible(false)]
    public class CellXf
    {
        public CellXf()
        {
        }

        /// <summary>
        /// An apply attribute is read first; the matching value is then copied only while its flag
        /// is true. With ApplyNumberFormat="0" the number format id stays 0 even if NumberFormatId
        /// is present. FormatId is copied regardless of any flag.
        /// </summary>
        public CellXf(CellFormat cellFormat)
        {
            if (cellFormat != null)
            {
                if (cellFormat.ApplyNumberFormat != null)
                    mApplyNumFormat = cellFormat.ApplyNumberFormat.Value;
                if (mApplyNumFormat && cellFormat.NumberFormatId != null)
                    mNumFmtId = cellFormat.NumberFormatId.Value;
                if (cellFormat.ApplyFont != null)
                    mApplyFont = cellFormat.ApplyFont.Value;
                if (mApplyFont && cellFormat.FontId != null)
                    mFontId = cellFormat.FontId.Value;
                if (cellFormat.FormatId != null)
                    mFormatId = cellFormat.FormatId.Value;
                if (cellFormat.ApplyAlignment != null)
                    mApplyAlignment = cellFormat.ApplyAlignment.Value;
                // Alignment children are copied only when present; absent ones keep the field
                // defaults below.
                if (mApplyAlignment && cellFormat.Alignment != null)
                {
                    var a = cellFormat.Alignment;
                    if (a.Horizontal != null)
                        hAlignment = a.Horizontal.Value;
                    if (a.Vertical != null)
                        vAlignment = a.Vertical.Value;
                    if (a.WrapText != null)
                        wrapText = a.WrapText.Value;
                    if (a.TextRotation != null)
                        mTextRotation = a.TextRotation.Value;
                }
                if (cellFormat.ApplyFill != null)
                    mApplyFill = cellFormat.ApplyFill.Value;
                if (cellFormat.ApplyBorder != null)
                    mApplyBorder = (bool)cellFormat.ApplyBorder;
            }
        }

        uint mNumFmtId;
        uint mFontId;
        uint mFormatId;
        HorizontalAlignmentValues hAlignment;
        /// <summary>
        /// Vertical alignment defaults to Bottom; horizontal alignment keeps the enum's default
        /// value.
        /// </summary>
        VerticalAlignmentValues vAlignment = VerticalAlignmentValues.Bottom;
        uint mTextRotation;
        bool wrapText;

        // qoute: http://blogs.office.com/2007/director-of-program-management/forums/p/7729/11286.aspx
        // The only answer I can give at this time is to please just always set these 
        // attributes, since functionally they are all defaulting to true if not explicitly stated.
        bool mApplyNumFormat = true;
        bool mApplyFont = true;
        bool mApplyAlignment = true;
        bool mApplyBorder = true;
        bool mApplyFill = true;

        public bool ApplyFont { get { return mApplyFont; } }
        public int FontId { get { return (int) mFontId; } }
        public uint NumFmtId { get { return mNumFmtId; } }
        public bool WrapText { get { return wrapText; } }
        public uint TextRotation { get{return mTextRotation;} }

        public HorizontalAlignmentValues HorizontalAlignment { get { return hAlignment; } }
        public VerticalAlignmentValues VerticalAlignment { get { return vAlignment; } }
    }

    [ComVisible(false)]
    public class CellStyleWrapper
    {
        /// <summary>
        /// Copies the style's format id, builtin id and name; missing attributes leave 0, 0 and "".
        /// </summary>
        public CellStyleWrapper(CellStyle cellStyle)
        {
            if (cellStyle != null)
            {
                if (cellStyle.FormatId != null)
                    mFormatId = cellStyle.FormatId.Value;
                if (cellStyle.BuiltinId != null)
                    mBuiltinId = cellStyle.BuiltinId.Value;
                if (cellStyle.Name != null)
                    mName = cellStyle.Name.Value;
            }
        }
        uint mFormatId;
        uint mBuiltinId;
        string mName = "";
    }

    [ComVisible(true), ClassInterface(ClassInterfaceType.None), Guid("D6A1F33B-0578-4A7D-8CAB-76F8D6AA4CBF")]
    public class RichRunPrImpl : RichRunPr
    {
        public RichRunPrImpl()
        {
        }
    }

    [ComVisible(true), ClassInterface(ClassInterfaceType.None), Guid("03E5FBF4-8A65-41D8-B676-71161449DE8D")]
    public class RichRunImpl : Common.OpenXmlElementCommon, RichRun
    {
        string mText = "";
        /// <summary>
        /// Concatenates the text of every direct Text child of the run in document order; a run
        /// without any gives "".
        /// </summary>
        public RichRunImpl(OpenXmlElement run, Common.CommonPart cp)
            : base(cp)
        {
            foreach (var x in run as OpenXmlElement)
            {
                if (x.GetType() == typeof(Text))
                {
                    var t = (Text)x;
                    if (t.Text != null)
                        mText += t.Text;
                }
            }
        }

        public string Text { get { return mText;} }
        public RichRunPr Properties { get { return null; } }
    }

    [ClassInterface(ClassInterfaceType.None), ComVisible(true), Guid("15CE723D-B4F6-4677-81F1-C171B587E4C4")]
    public class RichStringImpl : Common.OpenXmlElementCommon
    {
        public RichStringImpl(Common.CommonPart cp) : base(cp)
        {
        }

        public RichStringImpl(OpenXmlElement parent, Common.CommonPart cp)
            : base(cp)
        {
            SetElement(parent);
        }

        /// <summary>
        /// Accepts only a SharedStringItem, InlineString or CellValue and throws for anything else,
        /// including null. Each direct Run child becomes a RichRunImpl and marks the string as
        /// styled. Calling this again appends more runs and replaces the plain text.
        /// </summary>
        public void SetElement(OpenXmlElement parent)
        {
            if (parent == null ||
                (parent.GetType() != typeof(SharedStringItem) &&
                 parent.GetType() != typeof(InlineString) &&
                 parent.GetType() != typeof(CellValue)))
                throw new ArgumentException("argument must be non-null inline string or shared string item");
            foreach (var x in parent as OpenXmlElement)
            {
                if (x.GetType() == typeof(Run))
                {
                    mHasStyle = true;
                    mRuns.Add(new RichRunImpl(x, mCommon));
                }
            }
            // InnerText joins the text of all descendants, so the plain text includes the run text
            // as well.
            if (parent.InnerText != null)
            {
                mPlainText = parent.InnerText;
            }
        }

        public string PlainText { get { return mPlainText; } }

        public bool HasStyle()
        {
            return mHasStyle;
        }

        bool mHasStyle;
        List<RichRunImpl> mRuns = new List<RichRunImpl>();
        string mPlainText = "";
    }

    [ComVisible(true), ClassInterface(ClassInterfaceType.None), Guid("A31C209F-6593-408F-B541-34AD8623806C")]
    public class RowWrapperImpl : Common.OpenXmlElementCommon, RowWrapper
    {
        public int RowIndex { get { return mRowIndex; } }
        public double RowHeight { get { return mRowHeight; } }
        int mRowIndex;
        double mRowHeight;
        List<CellWrapperImpl> mCells = new List<CellWrapperImpl>();

        /// <summary>
        /// The Row must carry a RowIndex, since its Value is read unchecked. Cells are kept in
        /// document order, one wrapper per direct Cell child; a missing height leaves 0.
        /// </summary>
        public RowWrapperImpl(OpenXmlElement row, Common.CommonPart cp)
            : base(cp)
        {
            if (row == null || row.GetType() != typeof(Row))
                throw new ArgumentException("Argument must be non-null Row");
            var r = (Row) row;
            mRowIndex = (int) r.RowIndex.Value;
            foreach (var x in row as OpenXmlElement)
            {
                if (x.GetType() == typeof(Cell))
                    AddCell(x);
            }
            if (r.Height != null)
                mRowHeight = r.Height.Value;
        }

        /// <summary>
        /// Same as above but keeps only cells whose column index, derived from the cell reference
        /// by Utils.ReferenceToIndex, falls within startCol..endCol inclusive; each Cell therefore
        /// needs a CellReference.
        /// </summary>
        public RowWrapperImpl(OpenXmlElement row, int startCol, int endCol, Common.CommonPart cp) : base(cp)
        {
            if (row == null || row.GetType() != typeof(Row))
                throw new ArgumentException("Argument must be non-null Row");
            var r = (Row)row;
            mRowIndex = (int)r.RowIndex.Value;
            foreach (var x in row as OpenXmlElement)
            {
                if (x.GetType() == typeof(Cell))
                {
                    Utils.ReferenceToIndex(((Cell)x).CellReference.Value,
                        out int rowIndex, out int colIndex);
                    if(colIndex >= startCol
                       && colIndex <= endCol)
                        AddCell(x);
                }
            }
            if (r.Height != null)
                mRowHeight = r.Height.Value;
        }

        void AddCell(OpenXmlElement e)
        {
            mCells.Add(new CellWrapperImpl(e, mCommon));
        }

        /// <summary>
        /// i is the position in the kept-cell list, not a column number; out-of-range values give
        /// null.
        /// </summary>
        public CellWrapper GetCell(int i)
        {
            if (i >= 0 && i < mCells.Count)
                return mCells[i];
            return null;
        }

        public int CellCount
        {
            get { return mCells.Count; }
        }
    }

    /// <summary>
    /// Pairs a value with a flag so that a cached default value can be told apart from no value at
    /// all.
    /// </summary>
    public class CacheMarker<T>
    {
        private T value;
        private bool cached;
 
        public T Value
        {
            get { return value; }
        }

        public CacheMarker()
        {}

        /// <summary>
        /// Stores a value without marking it cached; only Cache sets the flag, and nothing clears
        /// it.
        /// </summary>
        public CacheMarker(T value)
        {
            this.value = value;
        }

        public void Cache(T value)
        {
            this.value = value;
            this.cached = true;
        }

        public bool IsCached()
        {
            return cached;
        }
    }
}
