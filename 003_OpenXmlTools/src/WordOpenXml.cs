/*
 * Contains the COM-visible numbering wrappers, which turn OOXML numbering values into small
 * integer codes, and the parser that builds the element list. Parse copies a COM IStream into
 * memory and opens it as a Word package. It fills the shared CommonPart, then flattens the body
 * into a list of paragraph and table wrappers and marks runs of consecutive paragraphs as chunks.
 * ConditionalMask holds the 12 cnfStyle bits, and StyleWrapper and StylesWrapper index styles by
 * id. Callers run Parse, check its result or ErrorMessage, walk the list with Count, GetType and
 * GetElement, and finally call Close.
 */
using System.Runtime.InteropServices;
using System.IO;
using OpenXmlTools.Common;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using System.Collections.Generic;
using System;

namespace OpenXmlTools
{
	//-------------------- class AbstractNumWrapperImpl --------------------
	[Guid("9AA8CBF0-1629-4BAC-AA3A-89EF583BE370"), ClassInterface(ClassInterfaceType.None), ComVisible(true)]
	public class AbstractNumWrapperImpl : AbstractNumWrapper
	{
		private AbstractNum abstractNum = null;
		private List<NumberingLevelWrapper> lvls = new List<NumberingLevelWrapper>();
		public AbstractNumWrapperImpl() {}
		/// <summary>
		/// Only an element whose exact type is AbstractNum is accepted. Null or any other type
		/// throws ArgumentException.
		/// </summary>
		public AbstractNumWrapperImpl(OpenXmlElement e)
		{
			if (e != null && e.GetType() == typeof(AbstractNum))
			{
				this.abstractNum = (AbstractNum) e;
				ProcessXml();
			}
			else
			{
				throw new System.ArgumentException("Argument must be non-null AbstractNum" );
			}
		}
		private void ProcessXml()
		{
			// Level children are collected in document order, and all other children are skipped.
			foreach (OpenXmlElement el in this.abstractNum)
			{
				if (el.GetType() == typeof(Level))
				{
					lvls.Add(new NumberingLevelWrapperImpl(el));
				}
			}
		}
		/// <summary>
		/// The index is a list position. With nine levels, GetNumberingLevel(9) returns null, while
		/// a negative index reaches the List indexer and throws.
		/// </summary>
		public NumberingLevelWrapper GetNumberingLevel(int i)
		{
			if (i >= lvls.Count)
			{
				return null;
			}
			return lvls[i];
		}
		public int AbstractNumId
		{
			get{return this.abstractNum.AbstractNumberId.Value;}
		}
		/// <summary>
		/// HybridMultilevel gives 0, Multilevel gives 1 and any other value gives -1. A missing
		/// multiLevelType element throws.
		/// </summary>
		public int MultiLevelType
		{
			get{
				switch (abstractNum.MultiLevelType.Val.Value)
				{
					case MultiLevelValues.HybridMultilevel: return 0;
					case MultiLevelValues.Multilevel: return 1;
					default: return -1;
				}
			}
		}
	}

	//-------------------- class NumWrapperImpl --------------------
	[Guid("8DF8B9D2-ABBF-42CE-83A3-6CD4F2133833"), ClassInterface(ClassInterfaceType.None), ComVisible(true)]
	public class NumWrapperImpl : NumWrapper
	{
		private NumberingInstance num = null;
		public NumWrapperImpl() {}
		/// <summary>
		/// Unlike AbstractNumWrapperImpl, a wrong or null element does not throw here. It leaves
		/// num null, and NumId and AbstractNumId then throw.
		/// </summary>
		public NumWrapperImpl(OpenXmlElement e)
		{
			if (e != null && e.GetType() == typeof(NumberingInstance))
			{
				this.num = (NumberingInstance) e;
				ProcessXml();
			}
		}
		private void ProcessXml() 
		{
			if (this.num == null) return;
			foreach (OpenXmlElement el in num)
			{
			}
		}
		public int NumId
		{
			get{return this.num.NumberID.Value;}
		}
		public int AbstractNumId
		{
			// Read from the val attribute of the instance's abstractNumId child element.
			get{return this.num.AbstractNumId.Val.Value;}
		}
	}

	//-------------------- class NumberingLevelWrapperImpl --------------------
	[Guid("F257883B-3B11-4668-8238-AE7ECC7B89BE"), ClassInterface(ClassInterfaceType.None), ComVisible(true)]
	public class NumberingLevelWrapperImpl : NumberingLevelWrapper
	{
		private Level level;
		public NumberingLevelWrapperImpl() {}
		public NumberingLevelWrapperImpl(OpenXmlElement e)
		{
			if (e != null && e.GetType() == typeof(Level))
			{
				this.level = (Level) e;
				ProcessXml();
			}
		}
		private void ProcessXml() 
		{
			if (this.level == null) return;
			foreach (OpenXmlElement el in level)
			{
			}
		}
		public int Start
		{
			// Throws when the level has no start element.
			get{return System.Convert.ToInt32(level.StartNumberingValue.Val.Value);}
		}
		/// <summary>
		/// Decimal gives 1, Bullet gives 0 and every other format gives -1.
		/// </summary>
		public int Format
		{
			get{switch(level.NumberingFormat.Val.Value)
				{
					case NumberFormatValues.Decimal: return 1;
					case NumberFormatValues.Bullet: return 0;
					default: return -1;
				}
			}
		}
		/// <summary>
		/// Center gives 2 and Right gives 3. Left and every other value give 0.
		/// </summary>
		public int Justification
		{
			get{switch(level.LevelJustification.Val.Value)
				{
					case LevelJustificationValues.Center: return 2;
					case LevelJustificationValues.Right: return 3;
					case LevelJustificationValues.Left: return 0;
					default: return 0;
				}
			}
		}
		public PreviousParagraphProperties PrevParaProperties
		{
			get { return level.PreviousParagraphProperties; }
		}
	}

	//-------------------- class WordProcessingMLParserImpl --------------------
	[Guid("7453F22C-01BB-40EB-BD99-D30834EDEEC2"), ClassInterface(ClassInterfaceType.None), ComVisible(true)]
	public class WordProcessingMLParserImpl : WordProcessingMLParser
	{
        /// <summary>
        /// Holds only paragraph and table wrappers, in body order, including those found inside
        /// container elements.
        /// </summary>
        private List<OpenXmlElementWrapper> elements = new List<OpenXmlElementWrapper>();
        /// <summary>
        /// The type name of each entry of elements, at the same index.
        /// </summary>
        private List<string> types = new List<string>();
	    /// <summary>
	    /// A single CommonPart shared by every wrapper this parser creates.
	    /// </summary>
	    private CommonPart common = new CommonPart();
	    private Stream mStream;
	    private bool mHasTable = false;

        public WordProcessingMLParserImpl() {}


        /// <summary>
        /// An out-of-range index returns false instead of throwing.
        /// </summary>
        public bool IsTable(int i) 
        {
            if (i < elements.Count && i >= 0) return this.elements[i] is TableWrapperImpl;
            else return false;
        }

        public bool IsPara(int i) 
        {
            if (i < elements.Count && i >= 0) return this.elements[i] is ParaWrapperImpl;
            else return false;
        }

        /// <summary>
        /// Paragraphs and tables are wrapped whole. Any other element is recursed into, so
        /// paragraphs and tables inside containers join the flat list. Every non-paragraph element,
        /// including a container or a bookmark between two paragraphs, first closes the open
        /// paragraph chunk, so two paragraphs split by one become two chunks of one.
        /// </summary>
        private void Add(OpenXmlElement e)
        {
            if (e.GetType() != typeof(Paragraph))
            {
                // Marks the chunk's first paragraph and stores its length, e.g. three paragraphs
                // then a table gives index 0 with count 3.
                if (mChunkFirstParaIndex >= 0 && mChunkParaCount > 0) {
                    ((ParaWrapperImpl)elements[mChunkFirstParaIndex]).SetChunkBegin().SetChunkParaCount(mChunkParaCount);
                }
                // -1 and 0 mean no chunk is open.
                mChunkFirstParaIndex = -1;
                mChunkParaCount = 0;
            }
            if (e.GetType() == typeof(Table))
            {
                // Set for any table the walk reaches. Tables inside another table are not visited
                // here, because the outer table is wrapped whole.
                mHasTable = true;
                this.elements.Add(new TableWrapperImpl(e, common));
                this.types.Add(ContentElement.TYPE_TABLE);
                return;
            }
            if (e.GetType() == typeof(Paragraph))
            {
                this.elements.Add(new ParaWrapperImpl(e, common, null));
                this.types.Add(ContentElement.TYPE_PARA);
                // The first paragraph after a closed chunk starts a new one. Each paragraph adds
                // one to the count that the chunk's first paragraph receives when the chunk
                // closes.
                if (mChunkFirstParaIndex == -1) mChunkFirstParaIndex = elements.Count - 1;
                mChunkParaCount++;
                return;
            }
            foreach (OpenXmlElement el in e)
            {
                Add(el);
            }
        }

        /// <summary>
        /// Only the upper bound is checked, so a negative index throws from the list instead of
        /// returning null.
        /// </summary>
        public string GetType(int i)
        {
            if (i < this.Count) return this.types[i];
            return null;
        }
        public OpenXmlElementWrapper GetElement(int i)
        {
            if (i < this.Count) return this.elements[i];
            return null;
        }
        public int Count
        {
            get{return elements.Count;}
        }
        /// <summary>
        /// Fields are nulled after closing, so a second call does nothing.
        /// </summary>
        public void Close()
        {
            if (mStream != null) {
                mStream.Close();
                mStream = null;
            }
            if (mDoc != null) {
                mDoc.Close();
                mDoc = null;
            }
        }
        public bool Parse(System.Runtime.InteropServices.ComTypes.IStream xml_stream) 
        {
            bool ok = true;
            try 
            {
                // A stream and package left open by an earlier Parse are released first.
                Close();
                byte [] converted;
                System.Runtime.InteropServices.ComTypes.STATSTG mstatstg;
                // Flag 0 requests the default statistics, which is enough to get the stream size
                // in cbSize.
                xml_stream.Stat(out mstatstg, 0);
                // The 64-bit size is cast to int. A size the cast turns negative makes the array
                // allocation throw, and the catch below turns that into a false result.
                int size = (int)mstatstg.cbSize;
                converted = new byte [size];
                // IStream.Read reports how many bytes it read through a pointer, so four bytes of
                // unmanaged memory receive that count.
                IntPtr bytesWritten2 = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(Int32)));
			    xml_stream.Read(converted, size, bytesWritten2);

				mStream = new MemoryStream();
                // Only the bytes actually read are copied, then the stream is rewound so the
                // package reader starts at the beginning.
                mStream.Write(converted, 0, Marshal.ReadInt32(bytesWritten2));
                mStream.Seek(0, SeekOrigin.Begin);
			    Marshal.FreeCoTaskMem(bytesWritten2);

                // Opened read-only. mStream stays open because the package keeps reading parts
                // from it until Close.
                mDoc = WordprocessingDocument.Open(mStream, false);
                MainDocumentPart mainPart = mDoc.MainDocumentPart;
                // A package without a document or body throws here, and Parse reports the
                // exception message.
                Body body = mainPart.Document.Body;
                // Need shared stuff before parsing all the elements in the body
                common.Theme = new ThemeWrapper(mainPart.ThemePart, common);
                common.Numbering = new NumberingWrapper(mainPart.NumberingDefinitionsPart, common);
                common.Styles = new StylesWrapper(mainPart.StyleDefinitionsPart, common);
                common.Settings = new SettingsWrapper(mainPart.DocumentSettingsPart, common);
                // A final sectPr child goes through Add's recursive path. It adds nothing, but it
                // closes the last paragraph chunk.
                foreach (OpenXmlElement el in body)
                {
                    Add(el);
                }
                // A body without sectPr ends on a paragraph, whose chunk Add left open.
                if (mChunkFirstParaIndex >= 0 && mChunkParaCount > 0) {
                    ((ParaWrapperImpl)elements[mChunkFirstParaIndex]).SetChunkBegin().SetChunkParaCount(mChunkParaCount);
                }
            } 
            catch (System.Exception e)
            {
                // The exception message becomes ErrorMessage and the call returns false.
                mError = e.Message;
                ok = false;
            }
            finally
            {
                // A parse that raised nothing but produced no elements, such as a body holding
                // only sectPr, is also reported as failure.
                if (ok && elements.Count == 0) {
                    mError = "no error but no elements were added. SOMETHING IS WRONG.";
                    ok = false;
                }
            }
            return ok;
        }
        public string ErrorMessage {
            get {return mError;}
        }
        public bool HasTable() {
            return mHasTable;
        }

        /// <summary>
        /// Stays at this initial text until a Parse call fails.
        /// </summary>
        private string mError = "no error";
        /// <summary>
        /// -1 means no paragraph chunk is open.
        /// </summary>
        private int mChunkFirstParaIndex = -1;
        private int mChunkParaCount;
        private WordprocessingDocument mDoc;
    }

    //-------------------- class ConditionalMask --------------------
    //
    //A ConditionalMask instance could be obtained from ConditionalFormatStyle (of cnfStyle).
    //Or it can be created with certain display style settings
    //
    [ComVisible(false)]
    public class ConditionalMask
    {
        // conditional constants
		public static readonly int CNF_FIRSTROW		= 0x800;
		/// <summary>
		/// Reading the 12-digit cnfStyle string from the left, digit 1 is 0x800 and digit 12 is
		/// 0x1. For example, "010000000000" is 0x400, the last row.
		/// </summary>
		public static readonly int CNF_LASTROW		= 0x400;
		public static readonly int CNF_FIRSTCOL		= 0x200;
		public static readonly int CNF_LASTCOL		= 0x100;
		public static readonly int CNF_BAND1VERT	= 0x80;
		public static readonly int CNF_BAND2VERT	= 0x40;
		public static readonly int CNF_BAND1HORZ	= 0x20;
		public static readonly int CNF_BAND2HORZ	= 0x10;
		public static readonly int CNF_NORTHEAST	= 0x4;
		public static readonly int CNF_NORTHWEST	= 0x8;
		public static readonly int CNF_SOUTHEAST	= 0x1;
		public static readonly int CNF_SOUTHWEST	= 0x2;

        public int Mask
        { get { return mMask; } }

        public bool FirstRow
        { get { return (mMask & CNF_FIRSTROW) != 0; } }
        public bool LastRow
        { get { return (mMask & CNF_LASTROW) != 0; } }
        public bool FirstCol
        { get { return (mMask & CNF_FIRSTCOL) != 0 ; } }
        public bool LastCol
        { get{ return (mMask & CNF_LASTCOL) != 0 ; } }
        public bool Band1Vert
        { get{ return (mMask & CNF_BAND1VERT) != 0 ; } }
        public bool Band2Vert
        { get { return (mMask & CNF_BAND2VERT) != 0 ; } }
        public bool Band1Horz
        { get { return (mMask & CNF_BAND1HORZ) != 0 ; } }
        public bool Band2Horz
        { get { return ( mMask & CNF_BAND2HORZ) != 0 ; } }
        public bool TopLeft
        { get { return (mMask & CNF_NORTHWEST) != 0; } }
        public bool TopRight
        { get { return (mMask & CNF_NORTHEAST) != 0; } }
        public bool BottomLeft
        { get { return (mMask & CNF_SOUTHWEST) != 0; } }
        public bool BottomRight
        { get { return (mMask & CNF_SOUTHEAST) != 0; } }

		/// <summary>
		/// Bitwise union. The receiver's source element is left as it was.
		/// </summary>
		public void Combine(ConditionalMask anotherMask)
		{ 
			mMask |= anotherMask.Mask; 
		}

        public ConditionalMask() { }
        /// <summary>
        /// Copies both the bits and the source element, so later changes to the copy leave the
        /// original alone.
        /// </summary>
        public ConditionalMask (ConditionalMask mask) 
        {
            mMask = mask.mMask;
			cnfStyle = mask.cnfStyle;
        }

        /// <summary>
        /// The val string is parsed as base 2, so "100000000000" gives 0x800. A null element, a
        /// missing val or a string that cannot be parsed leaves the mask at 0.
        /// </summary>
        public ConditionalMask (ConditionalFormatStyle cfs)
        {
            this.cnfStyle = cfs;
            if (this.cnfStyle != null)
            {
                try 
                {
                    mMask = System.Convert.ToInt32(cnfStyle.Val.Value, 2);
                } catch (System.Exception ) { }
            }

        }

        /// <summary>
        /// Row and column bits survive only when the table allows them, and banding bits are
        /// cleared when the table turns banding off. Corner bits are never touched. For example,
        /// 0xA80 with ApplyFirstCol false and ApplyNoVBand true becomes 0x800. A null tblPr throws.
        /// </summary>
        public void TableMask (TablePrImpl tblPr)
		{
			if (!tblPr.ApplyFirstCol) mMask &= ~CNF_FIRSTCOL;
			if (!tblPr.ApplyFirstRow) mMask &= ~CNF_FIRSTROW;
			if (!tblPr.ApplyLastCol) mMask &= ~CNF_LASTCOL;
			if (!tblPr.ApplyLastRow) mMask &= ~CNF_LASTROW;

			if (tblPr.ApplyNoHBand) mMask &= ~(CNF_BAND1HORZ | CNF_BAND2HORZ);
			if (tblPr.ApplyNoVBand) mMask &= ~(CNF_BAND1VERT | CNF_BAND2VERT);
		}

        /// <summary>
        /// Reads from the rightmost digit and doubles the place value at each step left, and any
        /// character other than '1' counts as 0. For example, "101" gives 1 + 4 = 5.
        /// </summary>
        public static int BinaryToDecimal (string bin) 
        {
            if (bin.Length == 0) return 0;
            int rval = bin[bin.Length-1] == '1' ? 1 : 0;
            int offset = 1;
            for (int i=bin.Length - 2; i>=0; i--) 
            {
                offset = offset << 1;
                if (bin[i] == '1')
                    rval += offset;
            }
            return rval;
        }

	    private int mMask = 0;
        ConditionalFormatStyle cnfStyle = null;
     }

    //-------------------- class StyleWrapper --------------------
    //    
    // Only used internally so no need for LCIDs and Guids etc.
    //
    [ComVisible(false)]
    public partial class StyleWrapper : OpenXmlElementCommon
    {
        // order in which conditionals are combined according to OOXML
        // ECMA Part 1 17.7.6.6
        public static readonly int CNF_BAND1VERT	= 0;
        /// <summary>
        /// These are slot indices into TableConditionalProperties and into the GetApplicationArray
        /// result. They are not ConditionalMask bit values and follow a different order.
        /// </summary>
        public static readonly int CNF_BAND2VERT	= 1;
        public static readonly int CNF_BAND1HORZ	= 2;
        public static readonly int CNF_BAND2HORZ	= 3;
        public static readonly int CNF_FIRSTROW		= 4;
        public static readonly int CNF_LASTROW		= 5;
        public static readonly int CNF_FIRSTCOL		= 6;
        public static readonly int CNF_LASTCOL		= 7;
        public static readonly int CNF_NORTHWEST	= 8;
        public static readonly int CNF_NORTHEAST	= 9;
        public static readonly int CNF_SOUTHWEST	= 10;
        public static readonly int CNF_SOUTHEAST	= 11;

        /// <summary>
        /// Sets the size of the conditional properties array and of the application array.
        /// </summary>
        public static readonly int CNF_TOTAL		= 12;

        // ECMA Part 1 17.7.6.6
        private TableStyleProperties [] mTableConditionalProperties = 
                                        new TableStyleProperties[CNF_TOTAL];

        /// <summary>
        /// The array has CNF_TOTAL entries, one per slot index defined above.
        /// </summary>
        public TableStyleProperties [] TableConditionalProperties
        {
            get { return mTableConditionalProperties; }
        }

        /// <summary>
        /// Entry i is true when the mask has the bit for slot i. For example, mask 0x880 sets index
        /// 0 (first vertical band) and index 4 (first row).
        /// </summary>
        public static bool [] GetApplicationArray (ConditionalMask cs)
        {
            return new bool[] {
                cs.Band1Vert,
                cs.Band2Vert,
                cs.Band1Horz,
                cs.Band2Horz,
                cs.FirstRow,
                cs.LastRow,
                cs.FirstCol,
                cs.LastCol,
                cs.TopLeft,
                cs.TopRight,
                cs.BottomLeft,
                cs.BottomRight
            };
        }

		/// <summary>
		/// Works on a copy, so the caller's mask is unchanged. A null tblPr returns an unfiltered
		/// copy.
		/// </summary>
		public static ConditionalMask TableMask(ConditionalMask mask, TablePrImpl tblPr)
		{
			ConditionalMask _mask = new ConditionalMask(mask);
			if (tblPr != null)
				_mask.TableMask(tblPr);
			return _mask;
		}


        public StyleWrapper(Style s, CommonPart cp) { mCommon = cp; style = s; ProcessXml(); }

        Style style;
        public string StyleId
        {
            get{return style.StyleId.Value;}
        }
        private StyleWrapper parentStyle = null;
        private string parentStyleId = null;
        /// <summary>
        /// Resolves the parent lazily through the shared Styles wrapper, so it needs Common.Styles
        /// to be assigned. An id with no matching style gives null, and the lookup is retried on
        /// the next call.
        /// </summary>
        public StyleWrapper ParentStyleWrapper
        {
            get 
            { 
                if (this.parentStyle == null && parentStyleId != null) 
                {
                    this.parentStyle = mCommon.Styles.GetStyle(parentStyleId); 
                }
                return this.parentStyle; 
            }
        }

        private StyleParagraphProperties pPr;
        private StyleRunProperties rPr;
        private StyleTableProperties tblPr;
        private StyleTableCellProperties tcPr;
        public StyleParagraphProperties ParaProperties
        {
            get { return pPr; }
        }
        public StyleRunProperties RunProperties
        {
            get { return rPr; }
        }
        public StyleTableProperties TableProperties
        {
            get { return tblPr; }
        }
        public StyleTableCellProperties TableCellProperties
        {
            get { return tcPr; }
        }
        /// <summary>
        /// Throws when the style element has no type attribute.
        /// </summary>
        public StyleValues Type
        {
            get { return style.Type.Value; }
        }
    }
    //-------------------- class StylesWrapper --------------------
    [ComVisible(false)]
    public class StylesWrapper : OpenXmlElementCommon
    {
        Styles styles;
        /// <summary>
        /// A null part leaves the dictionary empty, so GetStyle returns null for every id.
        /// </summary>
        public StylesWrapper(StyleDefinitionsPart sp, CommonPart cp) { mCommon = cp; this.styles = sp != null ? sp.Styles : null; ProcessXml(); }
        private void ProcessXml() 
        {
            if (styles == null) return;
            // Each document default is read inside its own try, so a missing default leaves only
            // that one property null.
            try { this.pPr = this.styles.DocDefaults.ParagraphPropertiesDefault.ParagraphPropertiesBaseStyle; } catch (Exception) { }
            try { this.rPr = this.styles.DocDefaults.RunPropertiesDefault.RunPropertiesBaseStyle; } catch (Exception) { }
            foreach (OpenXmlElement e in styles) 
			{
				Type t = e.GetType();
				if (t == typeof(Style))
                {
                    // A duplicate style id makes Dictionary.Add throw, which stops processing the
                    // remaining styles. While this loop runs, the shared CommonPart does not yet
                    // hold this object, because Parse assigns Styles after the constructor
                    // returns. Parent styles therefore resolve only later, through
                    // ParentStyleWrapper.
                    stylesList.Add(((Style)e).StyleId.Value, new StyleWrapper((Style)e, mCommon));
                }
            }
        }
        private Dictionary<string, StyleWrapper> stylesList = new Dictionary<string, StyleWrapper>();
        private ParagraphPropertiesBaseStyle pPr = null;
        private RunPropertiesBaseStyle rPr = null;
        public ParagraphPropertiesBaseStyle BaseParaProperties 
        {
            get{return pPr;}
        }
        public RunPropertiesBaseStyle BaseRunProperties
        {
            get{return rPr;}
        }
        /// <summary>
        /// A null or unknown id returns null. Ids are matched with the dictionary's default
        /// case-sensitive string comparison.
        /// </summary>
        public StyleWrapper GetStyle(string styleId)
        {
            if (styleId != null && stylesList.ContainsKey(styleId)) 
            {
                return stylesList[styleId];
            }
            else return null;
        }
    }
}
