/*
 * Wraps one spreadsheet cell for COM callers. The constructor reads the cell's position, declared
 * type, style index, text and formula. The text comes from the shared string table, an inline
 * string or the raw value. Later calls look up formatting in the shared stylesheet through the
 * style index. Whether the cell is a number, date or label is worked out lazily from the text and
 * number format and cached, so the first query fixes the answer for later ones. Formulas are
 * translated on first request, using the RangeData that the owning grid sets.
 */
using System;
using System.Linq;
using System.Threading;
using System.Runtime.InteropServices;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System.Text.RegularExpressions;
using OpenXmlTools.Common;
using System.Globalization;
namespace OpenXmlTools
{
	[ComVisible(true), ClassInterface(ClassInterfaceType.None), Guid("39A6CBBB-A341-463C-A40C-331011EC8AAD")]
	public class CellWrapperImpl : OpenXmlElementCommon, CellWrapper
	{
		/// <summary>
		/// Number of columns this cell covers when it starts a horizontal merge. It is 1 until
		/// ExcelDataImpl sets it from the sheet's merge list.
		/// </summary>
		public int Span { get { return mMergeSize; } set { mMergeSize = value; } }
		public int RowIndex { get { return mRow; } }
		public int ColIndex { get { return mCol; } }

        /// <summary>
        /// Values stored in mCachedType and returned by CellType. Only the numeric, label and date
        /// members are ever produced in this class.
        /// </summary>
        private enum EnumCellType
        {
            NumericCellType = 0,
            LabelCellType,//1
            DateCellType,//2
            CheckBoxCellType,//3
            RadioButtonCellType,//4
            ButtonCellType ,//5
            CellTypeIndeterminate=-1
        }

		// Number format sections
		private const int SectionPositive = 0;
		private const int SectionNegative = 1;
		private const int SectionZero = 2;
		private const int SectionText = 3;
		/// <summary>
		/// A format has all four sections only when SectionsCount equals this. The text format
		/// falls back to the positive section otherwise, and the zero format does when there are
		/// fewer than three sections.
		/// </summary>
		private const int SectionCount = 4;

		// Unit symbol positions
		private const int UnitPositionLeft = 1;
		private const int UnitPositionRight = 2;

		// NumberFormatInfo.CurrencyPositivePattern
		private const int CurrencyPatternPrefix = 0;
		private const int CurrencyPatternSuffix = 1;
		private const int CurrencyPatternPrefixSpace = 2;
		private const int CurrencyPatternSuffixSpace = 3;

		/// <summary>
		/// Reads a Cell, which must carry a CellReference. Shared strings and styles are resolved
		/// through the common part, so they must be loaded first. A shared formula's master is
		/// registered there, and a later cell sharing it points at it.
		/// </summary>
		public CellWrapperImpl(OpenXmlElement cell, CommonPart cp)
			: base(cp)
		{
			// The exact type test rejects null and every element that is not a Cell before the
			// cast below.
			if (cell == null || cell.GetType() != typeof(Cell))
				throw new ArgumentException("Argument must be non-null Cell");
			var c = (Cell) cell;
			Utils.ReferenceToIndex(c.CellReference.Value, out mRow, out mCol);
			if (c.DataType != null)
			{
				mHasType = true;
				mType = c.DataType.Value;
			}
			if (c.StyleIndex != null)
			{
				mHasStyle = true;
				mStyleIndex = (int) c.StyleIndex.Value;
			}
			// A shared string cell holds the item's index as its value.
			if (mHasType && mType == CellValues.SharedString)
			{
				// A shared string cell with no value keeps mRichString null, and IsANumber later
				// counts such a cell as a number.
				if (c.CellValue != null)
					mRichString = mCommon.Strings.GetString(Convert.ToInt32(c.CellValue.Text));
			}
			else if (mHasType && mType == CellValues.InlineString)
			{
				if (c.InlineString != null)
					mRichString = new RichStringImpl(c.InlineString, mCommon);
			}
			else if (c.CellValue != null)
				mRichString = new RichStringImpl(c.CellValue, mCommon);

			// -1 marks a cell that belongs to no shared formula group.
			mSharedFormulaIndex = -1;
			CellFormula f = c.CellFormula;
			if (f != null)
			{
				if (f.FormulaType != null && f.FormulaType.Value == CellFormulaValues.Shared && f.SharedIndex != null)
				{
					// The master carries the text; the other cells of the group are empty.
					mSharedFormulaIndex = (int) f.SharedIndex.Value;
					if (f.Text != "")
					{
						mRawFormula = new XFormula(f.Text, mRow, mCol);
						mCommon.SharedFormula.Add(mSharedFormulaIndex, mRawFormula);
					}
					else if (mCommon.SharedFormula.Get(mSharedFormulaIndex) != null)
						mRawFormula = new XFormula(mCommon.SharedFormula.Get(mSharedFormulaIndex), mRow, mCol);
				}
				else
					mRawFormula = new XFormula(f.Text, mRow, mCol);
			}
			// Both type caches start empty, and each is filled by the first query that reaches a
			// result.
			mMergeSize = 1;
			mCachedType = new CacheMarker<int>();
			mCacheIsNumber = new CacheMarker<bool>();
		}

        /// <summary>
        /// A cell without a style attribute reads cell format 0, because mStyleIndex keeps its
        /// default of 0.
        /// </summary>
        private CellXf CellFormat
		{
			get { return mCommon.StyleSheet.GetCellFormat(mStyleIndex); }
		}
		/// <summary>
		/// Must run before the first CaseViewFormula read. The converted formula is cached with
		/// whatever range was set at that time.
		/// </summary>
		public void setRangeData( RangeData rangeData )
		{
			mRangeData = rangeData;
		}
		/// <summary>
		/// Fetches the unit symbol of section 0 and the language tag once, then serves both from
		/// fields. GetUnit, GetUnitPosition, GetDateLocale and IsUsingSystemLongDate all go through
		/// here.
		/// </summary>
		private void GetModifiers()
		{
			if( !mUnitSymbolCached )
			{				
				mUnitSymbol = mCommon.StyleSheet.NumberFormats.GetUnitSymbol( CellFormat.NumFmtId, 0, out mUnitSymbolPosition );
				mUnitLangInfo = mCommon.StyleSheet.NumberFormats.GetLanguageInfo( CellFormat.NumFmtId );
				mUnitSymbolCached = true;
			}
		}
		/// <summary>
		/// True only when the format's unit matches the current culture's currency symbol and sits
		/// on the same side. Positive patterns 0 and 2 put the symbol first and need the left
		/// position; patterns 1 and 3 put it last and need the right position.
		/// </summary>
		public bool IsUsingSystemCurrencyFormat()
		{
			CultureInfo ci = Thread.CurrentThread.CurrentCulture;
			bool lsymbol_is_system = (ci.NumberFormat.CurrencySymbol == GetUnit());
			int position = ci.NumberFormat.CurrencyPositivePattern;
			bool lsymbol_position_is_system = ((position==CurrencyPatternPrefix || position==CurrencyPatternPrefixSpace) && GetUnitPosition() == UnitPositionLeft)
				|| ((position==CurrencyPatternSuffix || position==CurrencyPatternSuffixSpace) && GetUnitPosition() == UnitPositionRight);
			return (lsymbol_is_system && lsymbol_position_is_system);
		}
		public bool IsUsingSystemLongDate()
		{
			GetModifiers();
			return (mUnitLangInfo.Equals("F800", StringComparison.OrdinalIgnoreCase));
		}
		public bool IsUsingSystemShortDate()
		{
			// This is an exact string comparison after every 'm' in the format is uppercased. For
			// example, "m/d/yyyy" becomes "M/d/yyyy" and matches a culture whose short date
			// pattern is exactly that.
			string shortDatePattern = Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
			string dateFormatString = GetDateFormatString();
			return shortDatePattern == dateFormatString;
		}
		public string GetUnit()
		{
			GetModifiers();
			return mUnitSymbol;
		}
		public string GetDateLocale()
		{
			GetModifiers();
			try
			{
				// The tag is read as hexadecimal, so "409" becomes 0x409 = 1033, and the culture's
				// two-letter name is returned in double quotes. A tag that fails to parse, or an
				// unknown culture, throws inside the try and yields "".
				if (!mUnitLangInfo.Equals("F800", StringComparison.OrdinalIgnoreCase) &&
					!mUnitLangInfo.Equals(""))
					return "\"" + CultureInfo.GetCultureInfo(Convert.ToInt32(mUnitLangInfo, 16)).TwoLetterISOLanguageName + "\"";
			}
			catch (Exception)
			{ }
			return "";
		}
		public int GetUnitPosition()
		{
			GetModifiers();
			return mUnitSymbolPosition;
		}
		public bool WrapText { get { return CellFormat.WrapText; } }
		//	Data.Orientation
		private const int OrientLR = 0;
		private const int OrientBT = 2;
		private const int OrientTB = 3;
		public int Orientation
		{
			get
			{
				// Only rotations of 90 and 180 change the result. Any other angle, such as 45,
				// reports left to right.
				switch (CellFormat.TextRotation)
				{
					case 0:		return OrientLR;
					case 90:	return OrientBT;
					case 180:	return OrientTB;
					default:	return OrientLR;
				}
			}
		}
		// Data.HorizontalAlignment
		private const int HorzDefault = 0;
		private const int HorzLeft = 1;
		private const int HorzCenter = 2;
		private const int HorzRight = 3;
		private const int HorzJustify = 4;
		public int HorizontalAlignment
		{
			get
			{
				switch (CellFormat.HorizontalAlignment)
				{
					case HorizontalAlignmentValues.Left:		return HorzLeft;
					case HorizontalAlignmentValues.Right:		return HorzRight;
					case HorizontalAlignmentValues.Center:		return HorzCenter;
					// Justify is honoured only for label cells. Calling IsStringCell here can fill
					// the type cache.
					case HorizontalAlignmentValues.Justify:		return IsStringCell()?HorzJustify:HorzDefault;
					default:									return HorzDefault;
				}
			}
		}

		// Data.VerticalAlignment
		private const int VertDefault = 0;
		private const int VertTop = 1;
		private const int VertCenter = 2;
		private const int VertBottom = 3;
		private const int VertJustify = 4;
		public int VerticalAlignment
		{
			get
			{
				switch (CellFormat.VerticalAlignment)
				{
					case VerticalAlignmentValues.Top:		return VertTop;
					case VerticalAlignmentValues.Bottom:	return VertBottom;
					case VerticalAlignmentValues.Center:	return VertCenter;
					case VerticalAlignmentValues.Justify:	return VertJustify;
					default:								return VertDefault;
				}
			}
		}

		public bool IsDateCell()
		{
			// All three Is…Cell checks share one cache and store only a positive answer. After
			// IsDateCell caches Date, for example, IsNumberCell and IsStringCell both return false
			// without re-checking.
			if (mCachedType.IsCached())
				return (mCachedType.Value == (int)EnumCellType.DateCellType);
			bool b = IsANumber() && mCommon.StyleSheet.NumberFormats.IsDateFormat(CellFormat.NumFmtId);
            if (b)
                mCachedType.Cache((int)EnumCellType.DateCellType);
			return b;
		}
		public NegAs_e GetNegFormatting()
		{
			// The patterns are tried in order, and the first match wins. "(#,##0)" gives
			// NegAsMinValue, "#,##0 CR" gives NegAsCR, "\"0\"" gives NegAsZero, an empty section
			// gives NegAsBlank and "#,##0" gives NegAsPositive. "-#,##0" matches none, so it stays
			// NegAsNeg. A non-numeric cell, a missing format or a missing negative section also
			// stays NegAsNeg.
			NegAs_e negFormattingValue = NegAs_e.NegAsNeg;
			if (IsANumber())
			{
				string[] sections = mCommon.StyleSheet.NumberFormats.GetSections( CellFormat.NumFmtId );
				if( sections != null )
				{
					string negFormatting = sections[SectionNegative];
					if (negFormatting == null)
						negFormattingValue = NegAs_e.NegAsNeg;
					else if (neg_as_bracket_re.Match(negFormatting).Success)
						negFormattingValue = NegAs_e.NegAsMinValue;
					else if (neg_as_CR_re.Match(negFormatting).Success)
						negFormattingValue = NegAs_e.NegAsCR;
					else if (neg_as_zero_re.Match(negFormatting).Success)
						negFormattingValue = NegAs_e.NegAsZero;
					else if (neg_as_blank_re.Match(negFormatting).Success)
						negFormattingValue = NegAs_e.NegAsBlank;
					else if (neg_as_positive_re.Match(negFormatting).Success)
						negFormattingValue = NegAs_e.NegAsPositive;
				}
			}
			return negFormattingValue;
		}
        public bool IsNumberCell()
        {
            if (mCachedType.IsCached())
                return (mCachedType.Value == (int)EnumCellType.NumericCellType);
            bool b = IsANumber() && !IsDateCell();
            if (b)
                mCachedType.Cache((int)EnumCellType.NumericCellType);
            return b;
        }
        public bool IsStringCell()
        {
            if (mCachedType.IsCached())
                return (mCachedType.Value == (int)EnumCellType.LabelCellType);
            // A label is anything the numeric scan rejects; the number format is not consulted.
            bool b = !IsANumber();
            if (b)
                mCachedType.Cache((int)EnumCellType.LabelCellType);
            return b;
        }

		/// <summary>
		/// Scans the plain text once and caches the verdict for the cell's lifetime. It allows
		/// digits, one leading minus, one dot before any exponent, and one E or e that is not the
		/// first character, followed by an optional sign and digits. Text such as "1,234" fails on
		/// the comma. Empty text passes because the loop never runs.
		/// </summary>
		private bool IsANumber()
		{
			if (mCacheIsNumber.IsCached())
				return mCacheIsNumber.Value;
			if (mRichString == null)
			{
				mCacheIsNumber.Cache(true);
				return mCacheIsNumber.Value;
			}
			bool hasDot=false;
			int index = 0;
			// Starting at -999 keeps the "+" test below from matching before an exponent has been
			// seen, so a leading "+" fails as a non-digit.
			int expo_index = -999;
			string expo_str = "";
			bool hasExpo = false;
			string any_thing_goes = mRichString.PlainText;
			bool outcome = true;

			for (int i=0; i<any_thing_goes.Length; ++i)
			{
				char c = any_thing_goes[i];
                // index counts the characters already accepted, so it is 0 only for the first
                // character.
                if (c == '-')
                {
                    // A leading minus is skipped, and one directly after the exponent becomes the
                    // exponent's sign. Any other minus, as in "555-1234", fails the check.
                    if (index != 0)
                    {
                        if (hasExpo && (expo_index + 1 == i))
                            expo_str += c.ToString();
                        else
                        {
                            outcome = false;
                            break;
                        }
                    }
                }
                else if (c == '+' && expo_index + 1 == i)
                {
                    // sign of the exponent
                }
                else if (c == '.' && !hasExpo)
                {
                    if (hasDot)
                    {
                        outcome = false;
                        break;
                    }
                    hasDot = true;
                }
                else if (i>0 && IsExponent(c))
                {
                    if (hasExpo)
                    {
                        outcome = false;
                        break;
                    }
                    hasExpo = true;
                    expo_index = i;
                }
                else
                {
                    if (!Char.IsDigit(c))
                    {
                        outcome = false;
                        break;
                    }
                    else if (hasExpo)
                    {
                        expo_str += c.ToString();
                    }
                }
				index++;
			}
			if (outcome && hasExpo)
				try
				{
					double power_base = Convert.ToDouble(expo_str,CultureInfo.InvariantCulture);
					double base_base = Convert.ToDouble(any_thing_goes.Substring(0,expo_index),CultureInfo.InvariantCulture);
					mModifiedPlainText = Convert.ToString(base_base * Math.Pow(10,power_base),CultureInfo.InvariantCulture);
				}
				catch (Exception)
				{
					outcome = false;
				}
			mCacheIsNumber.Cache(outcome);
			return mCacheIsNumber.Value;
		}
		private bool IsExponent(char c)
		{
			return (c == 'E' || c == 'e');
		}
		public string DateValue
		{
			get
			{
				if (mRichString!=null && mRichString.PlainText!="")
				{
					try
					{
						// Integer text is shifted down by 61 and clamped at 0, so "100" gives "39"
						// and "30" gives "0". Text that Convert.ToInt32 rejects, such as
						// "45000.5", is returned unchanged.
						int i = Convert.ToInt32(mRichString.PlainText)-61;
						i = (i < 0)?0:i;
						return Convert.ToString(i);
					}
					catch (Exception)
					{}
				}
				return (mRichString!=null) ? mRichString.PlainText : "";
			}
		}
		public string PercentageValue
		{
			get
			{
				if( IsANumber() )
				{
					try
					{
						// The value is multiplied by 100 in the invariant culture, so "0.125"
						// gives "12.5". A cell with no text counts as a number, so the dereference
						// throws inside the try, and "" is returned below.
						return (Convert.ToString(Convert.ToDouble(mRichString.PlainText,CultureInfo.InvariantCulture)*100,CultureInfo.InvariantCulture));
					}
					catch (Exception)
					{}
				}
				return (mRichString!=null) ? mRichString.PlainText : "";
			}
		}
		public int CellType
		{
			get
			{
				// An explicit cell type in the file wins, even over a type cached by the checks
				// above, and Boolean counts as numeric. Otherwise the type is inferred from the
				// text and number format; "n" is the attribute's default, so it is inferred too.
				if (mCachedType.IsCached() && !mHasType)
					return mCachedType.Value;

				EnumCellType type = EnumCellType.CellTypeIndeterminate;

				if (mHasType)
				{
					switch (mType)
					{
						case CellValues.Boolean:
							type = EnumCellType.NumericCellType;
							break;
						case CellValues.Number:
							break;
						case CellValues.SharedString:
						case CellValues.String:
						case CellValues.InlineString:
							type = EnumCellType.LabelCellType;
							break;
						case CellValues.Date:
							type = EnumCellType.DateCellType;
							break;
							
					}
				}

				if (type == EnumCellType.CellTypeIndeterminate) 
				{
					if( IsDateCell() )
						type = EnumCellType.DateCellType;
					else if( IsNumberCell() )
						type = EnumCellType.NumericCellType;
					else
						type = EnumCellType.LabelCellType;
				}

				// Unlike the Is…Cell checks, this caches whatever type was chosen, label included.
				mCachedType.Cache((int)type);
				return mCachedType.Value;
			}
		}
		public int GetPositiveFormat()
		{
			if (mHasStyle)
			{
				uint numFmtId = mCommon.StyleSheet.GetCellFormat(mStyleIndex).NumFmtId;
				return GetSectionFormat(numFmtId, SectionPositive);
			}
			return 0;
		}
		public int GetNegativeFormat()
		{
			if (mHasStyle)
			{
				uint numFmtId = mCommon.StyleSheet.GetCellFormat(mStyleIndex).NumFmtId;
				return GetSectionFormat(numFmtId, SectionNegative);
			}
			return 0;
		}
		public int GetZeroFormat()
		{
			if (mHasStyle)
			{
				uint numFmtId = mCommon.StyleSheet.GetCellFormat(mStyleIndex).NumFmtId;
				if( mCommon.StyleSheet.NumberFormats.SectionsCount( numFmtId ) > SectionZero )
					return GetSectionFormat(numFmtId, SectionZero);
				else
					return GetSectionFormat(numFmtId, SectionPositive);
			}
			return 0;
		}
		public int GetTextFormat()
		{
			if (mHasStyle)
			{
				uint numFmtId = mCommon.StyleSheet.GetCellFormat(mStyleIndex).NumFmtId;
				if( mCommon.StyleSheet.NumberFormats.SectionsCount( numFmtId ) == SectionCount )
					return GetSectionFormat(numFmtId, SectionText);
				else
					return GetSectionFormat(numFmtId, SectionPositive);
			}
			return 0;
		}
		private int GetSectionFormat(uint numFmtId, int index)
		{
			string[] sections = mCommon.StyleSheet.NumberFormats.GetSections(numFmtId);
			return 0;
		}
		private string[] GetNumberFormatSections()
		{
			uint numFmtId = mCommon.StyleSheet.GetCellFormat(mStyleIndex).NumFmtId;
			return mCommon.StyleSheet.NumberFormats.GetSections(numFmtId);
		}
		private string GetSectionFormat(int i)
		{
			string[] sections = GetNumberFormatSections();
			// Returns null for an index outside 0 to 3 and for a cell format with no section list.
			if (i <0 || i>3 || sections == null)
				return null;
			return sections[i];
		}
		public string GetDateStyle()
		{
			// Uppercases every m and turns double quotes into single quotes, so "d \"de\" mmmm"
			// becomes "d 'de' MMMM". Returns null when there is no positive section.
			return (GetSectionFormat(SectionPositive) != null) ?
				GetSectionFormat(SectionPositive).Replace('m', 'M').Replace("\"", "'") : null;
		}
		/// <summary>
		/// Boolean cells report 0 decimals. Numeric cells count the placeholders after the first
		/// dot of the positive section, e.g. "#,##0.00" matches ".00", which gives 2, and a
		/// section with placeholders but no dot, e.g. "#,##0", gives 0. Everything else reports 2.
		/// </summary>
		public int Precision
		{
			get
			{
				if( mHasType && mType == CellValues.Boolean )
					return 0;
				// Reading CellType here may fill the type cache for later queries.
				if (CellType == (int)EnumCellType.NumericCellType)
				{
					string section = GetSectionFormat(SectionPositive);
					if (section != null)
					{
						Regex r_numbers = new Regex(@"\.[#0?]*");
						Match m_numbers = r_numbers.Match(section);
						if (m_numbers.Success)
							return m_numbers.Value.Length - 1;
						if (Regex.IsMatch(section, "[#0?]"))
							return 0;
					}
				}
				return 2;
			}
		}
		public int DigitGrouping
		{
			get
			{
				if (CellType == (int)EnumCellType.NumericCellType)
				{
					string section = GetSectionFormat(SectionPositive);
					if (section != null)
					{
						// A comma counts only between two placeholders. "#,##0" matches on "#,#",
						// but "0.00" and a trailing scaling comma as in "0," do not.
						Regex digitgroup = new Regex(@"[#0?],[#0?]");
						Match m_numbers = digitgroup.Match(section);
						if (m_numbers.Success)
							return DigitGroupingDefault;
					}
				}
				return DigitGroupingNone;
			}
		}
		public string GetDateFormatString()
		{
			if (mHasStyle)
			{
				string[] sections = GetNumberFormatSections();
				string section = null;
				if (sections != null)
					section = sections[SectionPositive];
                // Only the month letters are adjusted for .NET patterns. An unstyled cell or a
                // missing section gives "".
                if (section != null)
					return section.Replace('m', 'M');
			}
			return "";
		}
		private const int DigitGroupingNone = 0;
		private const int DigitGroupingDefault = 1;
		private const int DigitGroupingIndeterminate = 255;
		public string CaseViewFormula { get {
			if (mRawFormula == null)
				return null;
			// The conversion runs once. If it throws, the flag is still set and null is returned
			// from then on with no retry.
			if (!mFormulaConverted)
			{
				try
				{
					mCVFormula = FormulaConverter.getInstance().ConvertFormula(mRawFormula, mRangeData);
				}
				catch (Exception)
				{ }
				mFormulaConverted = true;
			}
			return mCVFormula;
		} }
		public string PlainText
		{
			get
			{
				// The expanded form of exponent text exists only after IsANumber has run, through
				// any type query. Before that, the raw text is returned.
				if (mModifiedPlainText == null)
					return (mRichString!=null)?mRichString.PlainText:"";
				return mModifiedPlainText;
			}
		}
		public string PlainTextWithQuote { get { return "\"" + PlainText + "\""; } }
		public string PlainTextEscaped { get { return Utils.EscapeText(PlainText); } }
		public OfficeFont Font
		{
			get
			{
				if (mHasStyle)
					return mCommon.StyleSheet.GetFontFromCellFormat(mStyleIndex);
				else
					return ExcelFont.DefaultFont;
			}
		}
		private static Regex neg_as_bracket_re = new Regex(
			@"
                \(            # Match any opening parenthisis, starting from anywhere in the string
                (?>[^)]*)     # Followed by zero or more non closing parenthisis character in an atomic group (no backtracking)
                \)            # Followed by matching any closing parenthisis
              ",
			RegexOptions.Compiled|RegexOptions.IgnorePatternWhitespace);
		/// <summary>
		/// Matches CR at the end of the section, raw or quoted, e.g. "#,##0 CR" or "#,##0\"CR\"".
		/// </summary>
		private static Regex neg_as_CR_re = new Regex(
			@"
                (?>
                      CR""     # Match double quoted CR followed by zero or one double quote
                    | C""R""   # OR Match raw C followed by double qutoed R (not likely scenario)
                    | C""R     # OR Match double quoted C followed by raw R (not likely scenario)
                    | CR       # OR Match raw CR
                )
                (?>\s*)        # Followed by possible whitespace
                $              # Match end of string
              ",
			RegexOptions.Compiled|RegexOptions.IgnorePatternWhitespace);
		private static Regex neg_as_zero_re = new Regex(
			@"
                ^(?>\s*)                    # Match from start of string with possible leading whitespace
                (?>                         # Atomic match (no backtracking)
                      (?>                   # Atomic match (no backtracking)
                          ""                # Followed by begining double quote
                            (?>             # Atomic Match (no backtracking)
                                (?>0+)      # Followed by 1 or more 0s
                                \.?(?>0*)   # Followed by possibly a dot, and 0 or more 0s.
                            )
                          ""                # Followed by ending double quote
                      )
                    | (?>                   # OR Atomic match (no backtracking)
                          (?>(?:\\0)+)      # Match \0 anywhere in string
                          \.?(?>(?:\\0)*)   # Followed by possibly a dot, and 0 or more \0s.
                      )
                )
                (?>\s*)$                    # Followed by possible trailing whitespace to end of string
              ",
			RegexOptions.Compiled|RegexOptions.IgnorePatternWhitespace);
		/// <summary>
		/// Succeeds when a placeholder comes before any minus sign or double quote. "#,##0"
		/// matches, but "-#,##0" does not.
		/// </summary>
		private static Regex neg_as_positive_re = new Regex(
			@"
                ^                     # Anchor to begining of string
                (?>                   # Atomic Match (no backtracking)
                    [^-#0.""]*        # Match where characters are not a -ve sign, #, 0, ., or double quote.
                )
                [#0.]                 # Followed by either a #, 0 or a dot (.).
                ",
			RegexOptions.Compiled|RegexOptions.IgnorePatternWhitespace);
		/// <summary>
		/// Matches an empty section or one holding only a quoted run of whitespace, such as "\"
		/// \"".
		/// </summary>
		private static Regex neg_as_blank_re = new Regex(
			@"
                ^                             # Anchor to begining of string
                (?>\s*)                       # Match with 0 or more whitespace characters
                (?>                           # Atomic Match (no backtracking)
                      "" (?>\s*) "" (?>\s*)   # OR start double quote with 0 or more whitespace and end double quote and 0 or more whitespace
                    |                         # Empty
                )
                $                             # End of string
              ",
			RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);

		private int mRow;
		private int mCol;
		private bool mHasType;
		private CellValues mType;
		private int mStyleIndex;
		private bool mHasStyle;
		/// <summary>
		/// Set only by IsANumber, for text with an exponent.
		/// </summary>
		private string mModifiedPlainText;
		private XFormula mRawFormula;
		private string mCVFormula;
		private int mSharedFormulaIndex;
		/// <summary>
		/// Marks that CaseViewFormula has tried a conversion, whether or not it succeeded.
		/// </summary>
		private bool mFormulaConverted;
		private RichStringImpl mRichString;
		private int mMergeSize;
		CacheMarker<int> mCachedType;
		/// <summary>
		/// Caches IsANumber's verdict separately from the cell type, so the digit scan runs once
		/// per cell.
		/// </summary>
		CacheMarker<bool> mCacheIsNumber;
		private string mUnitSymbol;
		private int mUnitSymbolPosition;
		private bool mUnitSymbolCached;
		private string mUnitLangInfo;
		private RangeData mRangeData;
	}
}
