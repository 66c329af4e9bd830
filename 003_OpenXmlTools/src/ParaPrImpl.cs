/*
 * Builds a paragraph's effective properties by applying property elements from several sources in
 * turn, each later source overwriting what earlier ones set. Callers pass an element, a style id,
 * or a style chain that is applied by recursion. ProcessXml walks the element's direct children
 * and keeps indentation, justification, numbering, borders, style id, conditional mask and tab
 * stops. The getters turn the stored elements into plain numbers, falling back to 0 or null when a
 * value is absent or cannot be read.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

using OpenXmlTools.Common;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using BorderType = DocumentFormat.OpenXml.Wordprocessing.BorderType;

namespace OpenXmlTools
{
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("54FD03E6-138F-4317-9EEA-3B099F39054E")]
	[ComVisible(true)]
	public class ParaPrImpl: StyleableElement, ParaPr
	{
		/// <summary>
		/// Each side keeps the last border element any source gave; a later source without that
		/// side leaves the earlier one in place.
		/// </summary>
		private BorderWrapperImpl mBorderLeft = null;
		private BorderWrapperImpl mBorderRight = null;
		private BorderWrapperImpl mBorderTop = null;
		private BorderWrapperImpl mBorderBottom = null;
		private BorderWrapperImpl mBorderBetween = null;

		private string mParaStyleId;

		/// <summary>
		/// Each Indentation or Justification found replaces the stored element whole, so attributes
		/// are not merged across sources: a later Indentation with only a left value drops an
		/// earlier hanging value.
		/// </summary>
		private DocumentFormat.OpenXml.Wordprocessing.Indentation mIndentation;
		private DocumentFormat.OpenXml.Wordprocessing.Justification mJustification;
		
		private NumberingProperties mNumberingProperties;

		private ParagraphBorders mParaBorders;

		public BorderWrapper BorderLeft {
			get { return mBorderLeft; }
		}

		public BorderWrapper BorderRight {
			get { return mBorderRight; }
		}

		public BorderWrapper BorderTop {
			get { return mBorderTop; }
		}

		public BorderWrapper BorderBottom {
			get { return mBorderBottom; }
		}

		public BorderWrapper BorderBetween {
			get { return mBorderBetween; }
		}

		public bool HasBorder {
			get { return mBorderLeft != null || mBorderRight != null || mBorderTop != null || mBorderBottom != null; }
		}

		public new string Type {
			get { return "ParaPr"; }
		}
		
		/// <summary>
		/// Starts empty; properties come only from later AddParaProperties calls.
		/// </summary>
		public ParaPrImpl(CommonPart cp)
		{
			mCommon = cp;
		}

		public ParaPrImpl(OpenXmlElement pPr, CommonPart cp)
		{
			mCommon= cp;

			AddParaProperties(pPr);
		}

		public void AddParaProperties(string styleId)
		{
			AddParaProperties(mCommon.Styles.GetStyle(styleId));
		}

		public void AddParaProperties(OpenXmlElement pPr)
		{
			if (pPr != null) {
				ProcessXml(pPr);
			}
		}

		/// <summary>
		/// Applies the parent style first and then this style, so a style's own paragraph
		/// properties override what it inherits; the recursion stops at a null parent.
		/// </summary>
		private void AddParaProperties(StyleWrapper sw)
		{
			if (sw == null) {
				return;
			}
			AddParaProperties(sw.ParentStyleWrapper);
			AddParaProperties((OpenXmlElement) sw.ParaProperties);
		}

		/// <summary>
		/// Only direct children are examined; children of other types are ignored.
		/// </summary>
		private void ProcessXml(OpenXmlElement element)
		{
			foreach (OpenXmlElement oe in element){
				Type t = oe.GetType();
				if (t == typeof(Indentation)) {
					mIndentation = (Indentation) oe;
				} else if (t == typeof(Justification)) {
					mJustification = (Justification) oe;
				} else if (t == typeof(NumberingProperties)) {
					mNumberingProperties  = (NumberingProperties) oe;
				} else if (t == typeof(ParagraphBorders)) {
					mParaBorders = (ParagraphBorders) oe;
					AddBorders((ParagraphBorders) oe);
				} else if (t == typeof(ParagraphStyleId)) {
					mParaStyleId = ((ParagraphStyleId)oe).Val.Value;
				} else if (t == typeof(ConditionalFormatStyle)) {
					cnfStyle = new ConditionalMask((ConditionalFormatStyle) oe);
				} else if (t == typeof(Tabs)) {
					AddTabs((Tabs) oe);	
				}
			}
		}

		private List<TabWrapperImpl> mTabs = new List<TabWrapperImpl>();

		private void AddTabs(Tabs tabs)
		{
			foreach(OpenXmlElement oe in tabs){
				if (oe.GetType() == typeof (TabStop)) {
					TabWrapperImpl t = new TabWrapperImpl(oe, mCommon);
					// A tab stop replaces one at the same position from an earlier source. Cleared
					// ones (negative justification) only remove it, so TabsCount can be lower than
					// the number of tab stops in the XML.
					mTabs.RemoveAll(x => x.Position == t.Position);
					if (t.Justification >= 0) {
						mTabs.Add(t);
					}
				}
			}
		}

		public int TabsCount {
			get { return mTabs.Count; }
		}

		/// <summary>
		/// Returns null for any index outside 0 to TabsCount-1.
		/// </summary>
		public TabWrapper GetTab(int i)
		{
			if (i >= 0 && i < mTabs.Count) {
				return mTabs[i];
			}else {
				return null;
			}
		}

		/// <summary>
		/// Start and left borders both fill the left slot, and end and right borders fill the right
		/// slot; when both appear in one element the later child wins.
		/// </summary>
		private void AddBorders(ParagraphBorders borders){
			foreach (OpenXmlElement oe in borders){
				BorderType b = (BorderType) oe;
				Type t = oe.GetType();
				if (t == typeof (LeftBorder) || t == typeof (StartBorder)) {
					mBorderLeft = new BorderWrapperImpl(oe, mCommon);
				} else if (t == typeof (RightBorder) || t == typeof (EndBorder)) {
					mBorderRight = new BorderWrapperImpl(oe, mCommon);
				} else if (t == typeof (TopBorder)) {
					mBorderTop = new BorderWrapperImpl(oe, mCommon);
				} else if (t == typeof (BottomBorder)) {
					mBorderBottom = new BorderWrapperImpl(oe, mCommon);
				} else if (t == typeof (BetweenBorder)) {
					mBorderBetween = new BorderWrapperImpl(oe, mCommon);
				}
			}
		}

		public DocumentFormat.OpenXml.Wordprocessing.NumberingProperties NumberingProperties
		{
			get { return mNumberingProperties; }
		}

		/// <summary>
		/// Maps justification to 0 for left, 1 for both, 2 for center and 3 for right; any other
		/// value and an absent element both give 0, the same as left.
		/// </summary>
		public int Justification 
		{
			get {
				if (mJustification != null) {
					switch (mJustification.Val.Value) {
					case JustificationValues.Left:
						return 0;
					case JustificationValues.Both:
						return 1;
					case JustificationValues.Center:
						return 2;
					case JustificationValues.Right:
						return 3;
					}
				}
				return 0;
			}
		}

		/// <summary>
		/// Returns the left indent multiplied by 5, e.g. 720 gives 3600; no indentation, no left
		/// value or a value Convert cannot parse gives 0.
		/// </summary>
		public int IndentLeft {
			get {
				try {
					return Convert.ToInt32(mIndentation.Left.Value) * 5;
				} catch (Exception){}
				return 0;
			}
		}

		public int IndentRight {
			get {
				try {
					return Convert.ToInt32(mIndentation.Right.Value) *5;
				} catch (Exception){}
				return 0;
			}
		}

		public int IndentFirst {
			get{
				try {
					if (mIndentation != null) {
						if (mIndentation.Hanging != null) {
							return - Convert.ToInt32(mIndentation.Hanging.Value) * 5;
						} else if (mIndentation.FirstLine != null) {
							return Convert.ToInt32(mIndentation.FirstLine.Value) * 5;
						}
					}
				} catch (Exception){}
				return 0;
			}
		}

		/// <summary>
		/// The paragraph style id from the last source that carried one, or null.
		/// </summary>
		public string Id {
			get {return mParaStyleId;}
		}
	}
}
