/*
 * Wraps one run, layering run properties in this order: the styles part's base run properties, the
 * table style, the table style's conditional run sections, the paragraph style, the run style and
 * the run's own properties. Later layers override earlier ones. It then reads the run's direct
 * children into a text string and a list of break positions.
 */
using System;
using System.Runtime.InteropServices;

using OpenXmlTools.Common;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;

namespace OpenXmlTools
{
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("2F480732-1C9A-43A2-939A-74242CE0A256")]
	[ComVisible(true)]
	public class RunWrapperImpl : ContentElement, RunWrapper, OpenXmlElementWrapper
	{
		private Run run;
		private string text = "";

		private RunBreakImpl mBreaks = new RunBreakImpl();

		private RunPrImpl mRunProperties;
		
		private RunProperties rPr;
		private string mTableStyleId;
		private string mParaStyleId;
		private string mRunStyleId;

		public new String Type { get{ return TYPE_RUN;}}
			
		public RunWrapperImpl(OpenXmlElement e, CommonPart cp, OpenXmlElementWrapper parent)
		{
			mCommon = cp;
			mParent = parent;
			// These reads rely on the parent paragraph having its style id and properties set
			// before it creates runs, as ParaWrapperImpl does.
			mTableStyleId = (ParentTable != null) ? ParentTable.StyleId : null;
			mParaStyleId = (ParentPara != null) ? ParentPara.StyleId : null;
			if (e != null && e.GetType() == typeof(Run)) {
				run = (Run) e;
				rPr = run.RunProperties;
				mRunProperties = new RunPrImpl(mCommon);
				mRunProperties.AddRunProperties(mCommon.Styles.BaseRunProperties);
				mRunProperties.AddRunProperties(mTableStyleId);
				try {
					// The mask is combined as for paragraphs, but starting from the parent
					// paragraph's mask; an exception skips only this conditional layer.
					ConditionalMask cm = new ConditionalMask();
					ParaPrImpl ppri = (ParentPara != null) ? ParentPara.GetProperties() : null;
					if (ppri != null && ppri.CNFStyle != null) {
						cm.Combine(ppri.CNFStyle);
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
								mRunProperties.AddRunProperties(sw.TableConditionalProperties[i].RunPropertiesBaseStyle);
							}
						}
					}
				}catch (Exception){};
				mRunProperties.AddRunProperties(mParaStyleId);
				if (rPr != null && rPr.RunStyle != null) {
					mRunStyleId = rPr.RunStyle.Val.InnerText;
					mRunProperties.AddRunProperties(mRunStyleId);
				}
				mRunProperties.AddRunProperties(rPr);
				ProcessXml();
			} else {
				throw new ArgumentException("Argument must be non-null Run");
			}
		}

		private void ProcessXml()
		{
			// Text elements are concatenated, a tab becomes a tab character and a break records
			// the current text length. So "ab", a break, then "cd" give text "abcd" with a break
			// at 2. Other children add nothing.
			foreach (OpenXmlElement t in run) {
				Type tt = t.GetType();
				if (tt == typeof(Text)) {
					Text ot = (Text) t;
					if (ot.Text != null) {
						text += ot.Text;
					}
				} else if (tt == typeof(TabChar)) {
					text += "\t";
				} else if (tt == typeof(Break)) {
					mBreaks.AddBreak(text.Length);
				}
			}
		}

		public RunBreak Break
		{
			get{ return mBreaks;}
		}

		public RunPr Properties
		{
			get { return mRunProperties; }
		}

		public string Text{
			get {return text;}
		}
	}
}
