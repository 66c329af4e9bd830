/*
 * Wraps one Word paragraph: it builds the paragraph's effective properties by layering sources in
 * a fixed order, then wraps each run that belongs to it. The layers are the styles part's base
 * paragraph properties, the table style, the table style's conditional sections, the paragraph
 * style, the numbering level and the paragraph's own properties, so later layers win. Numbering
 * comes from the paragraph's own numbering element or, failing that, from its styles, and is
 * resolved to a level through the shared numbering part. Runs are created last, after the
 * properties exist, with this wrapper as their parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using OpenXmlTools.Common;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;

namespace OpenXmlTools
{
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("B71823B9-79BE-414B-9F35-9746809FEC02")]
	[ComVisible(true)]
	public class ParaWrapperImpl: ContentElement, ParaWrapper, OpenXmlElementWrapper
	{
		private NumberingProperties numPr;

		private NumberingLevelWrapper numberingLevel;

		private string mParaStyleId;
		private string mTableStyleId;

		private Paragraph para;
		private ParagraphProperties pPr;

		private List<RunWrapper> runs = new List<RunWrapper>();

		public new string Type {
			get { return TYPE_PARA; }
		}

		private ParaPrImpl mParaProperties;

		public ParaWrapperImpl(OpenXmlElement e, CommonPart cp, OpenXmlElementWrapper parent)
		{
			mCommon = cp;
			mParent = parent;

			// mParent is set first; the table style id is needed both for the table style layer
			// and for the conditional step below.
			mTableStyleId = (ParentTable != null) ? ParentTable.StyleId : null;

			if (e != null && e.GetType() == typeof(Paragraph)) {
				para = (Paragraph) e;
				pPr = para.ParagraphProperties;
				if (pPr != null) {
					numPr = pPr.NumberingProperties;
				}
				
				mParaProperties = new ParaPrImpl(mCommon);
				mParaProperties.AddParaProperties((OpenXmlElement) mCommon.Styles.BaseParaProperties);
				mParaProperties.AddParaProperties(mTableStyleId);
				
				try {
					// Combines the conditional masks of this paragraph, its cell and its row. If
					// any bit is set, the mask, passed through TableMask with the table's
					// properties, selects sections of the table style's conditional properties,
					// which are layered in array order. An exception, for example when there is no
					// table style, ends this step, and construction continues.
					ConditionalMask cm = new ConditionalMask();
					if (pPr != null && pPr.ConditionalFormatStyle != null) {
						cm.Combine(new ConditionalMask(pPr.ConditionalFormatStyle));
					}
					TableCellPrImpl tcpi = (ParentCell != null) ? ParentCell.GetProperties() : null;
					if (tcpi != null && tcpi.CNFStyle != null) {
						cm.Combine(tcpi.CNFStyle);
					}
					TableRowPrImpl trpi = (ParentRow != null) ? ParentRow.GetProperties() : null;
					if (trpi != null && trpi.CNFStyle != null) {
						cm.Combine(trpi.CNFStyle);
					}
					if (cm.Mask != 0) {
						StyleWrapper sw = mCommon.Styles.GetStyle(mTableStyleId);
						bool[] apply = StyleWrapper.GetApplicationArray(StyleWrapper.TableMask(cm, ParentTable.GetProperties()));
						for(int i=0;i<apply.Length;i++) {
							if (apply[i] && sw.TableConditionalProperties[i] != null) {
								mParaProperties.AddParaProperties(sw.TableConditionalProperties[i].StyleParagraphProperties);
							}
						}
					}
				} catch (Exception){};
				if (pPr != null && pPr.ParagraphStyleId != null) {
					mParaStyleId = pPr.ParagraphStyleId.Val.InnerText;
					mParaProperties.AddParaProperties(mParaStyleId);
				}
				// Without numbering of its own, the paragraph takes what the styles give.
				if (numPr == null) {
					numPr = mParaProperties.NumberingProperties;
				}
				// numPr must be final before this first read, since NumberingLevel caches the
				// level it resolves from numPr and NumLvl.
				if (NumberingLevel != null) {
					mParaProperties.AddParaProperties(NumberingLevel.PrevParaProperties);
				}
				// The paragraph's own properties go last so they override every style layer.
				mParaProperties.AddParaProperties(pPr);
				ProcessXml();
			} else {
				throw new ArgumentException("Argument must be non-null Paragraph");
			}
		}

		public string StyleId { get {return mParaStyleId;}}

		private bool mChunkBegin;

		/// <summary>
		/// Returns this so calls can be chained onto the constructor.
		/// </summary>
		public ParaWrapperImpl SetChunkBegin()
		{
			mChunkBegin = true;
			return this;
		}

		public bool IsChunkFirst {
			get { return mChunkBegin; }
		}
		private int mChunkParaCount;

		public ParaWrapperImpl SetChunkParaCount(int count)
		{
			mChunkParaCount = count;
			return this;
		}

		public int ChunkParaCount {
			get { return mChunkParaCount;}
		}

		public ParaPr Properties {
			get { return mParaProperties; }
		}

		public ParaPrImpl GetProperties()
		{
			return mParaProperties;
		}

		private void ProcessXml()
		{
			// Runs inside hyperlinks, fields or tracked insertions belong to the paragraph too;
			// those of a paragraph nested in it, such as a text box's, do not.
			foreach (OpenXmlElement t in para.Descendants()) {
				if (t.GetType() == typeof(Run) && t.Ancestors<Paragraph>().First() == para) {
					runs.Add(new RunWrapperImpl(t, mCommon, this));
				}
			}
		}

		/// <summary>
		/// Returns null at or past RunCount.
		/// </summary>
		public RunWrapper GetRun(int i)
		{
			if (i >= RunCount) {
				return null;
			}
			return runs[i];
		}

		public int RunCount {
			get{ return runs.Count;}
		}

		// Return MultiLevelType enum. Return -1 if error
		public int MultiLevelType {
			get {
				try {
					return Common.Numbering.GetAbstractNum(numPr.NumberingId.Val.Value).MultiLevelType;
				} catch (Exception){}
				return -1;
			}
		}

		/// <summary>
		/// Resolved on the first successful read and cached; while the lookup fails, e.g. with no
		/// numbering, it returns null and is tried again on the next read.
		/// </summary>
		public NumberingLevelWrapper NumberingLevel {
			get {
				try {
					if (numberingLevel == null) {
						numberingLevel =
							Common.Numbering.GetNumberingLevel(numPr.NumberingId.Val.Value, NumLvl);
					}
				} catch (Exception){}
				return numberingLevel;
			}
		}

		public int NumId {
			// Throws if the numbering element is present but lacks an id value.
			get{ if (numPr == null) return -1; return numPr.NumberingId.Val.Value;}
		}

		public int NumLvl {
			// A numbering element without a level element means level 0.
			get{ if (numPr == null) return -1; return numPr.NumberingLevelReference != null ? numPr.NumberingLevelReference.Val.Value : 0;}
		}
	}
}
