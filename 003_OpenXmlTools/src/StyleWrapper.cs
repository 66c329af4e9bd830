using System;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;

namespace OpenXmlTools
{
    //-------------------- class StyleWrapper (reading the style) --------------------
    public partial class StyleWrapper
    {
        /// <summary>
        /// Only direct children of the style are read; a later element of the same kind replaces
        /// the earlier one. The parent is kept by id only and looked up by ParentStyleWrapper.
        /// </summary>
        private void ProcessXml()
        {
            if (style == null) return;
            foreach (OpenXmlElement e in style)
            {
                Type t = e.GetType();
                if (t == typeof(BasedOn))
                {
                    BasedOn b = (BasedOn) e;
                    parentStyleId = (b.Val != null) ? b.Val.Value : null;
                }
                else if (t == typeof(StyleParagraphProperties))
                {
                    pPr = (StyleParagraphProperties) e;
                }
                else if (t == typeof(StyleRunProperties))
                {
                    rPr = (StyleRunProperties) e;
                }
                else if (t == typeof(StyleTableProperties))
                {
                    tblPr = (StyleTableProperties) e;
                }
                else if (t == typeof(StyleTableCellProperties))
                {
                    tcPr = (StyleTableCellProperties) e;
                }
                else if (t == typeof(TableStyleProperties))
                {
                    AddConditionalProperties((TableStyleProperties) e);
                }
            }
        }

        /// <summary>
        /// Files a tblStylePr under the index of its type. wholeTable has no index and a
        /// tblStylePr without a type is skipped, so both are dropped.
        /// </summary>
        private void AddConditionalProperties(TableStyleProperties tsp)
        {
            if (tsp.Type == null || !tsp.Type.HasValue) return;
            int i = -1;
            switch (tsp.Type.Value)
            {
                case TableStyleOverrideValues.FirstRow: i = CNF_FIRSTROW; break;
                case TableStyleOverrideValues.LastRow: i = CNF_LASTROW; break;
                case TableStyleOverrideValues.FirstColumn: i = CNF_FIRSTCOL; break;
                case TableStyleOverrideValues.LastColumn: i = CNF_LASTCOL; break;
                case TableStyleOverrideValues.Band1Vertical: i = CNF_BAND1VERT; break;
                case TableStyleOverrideValues.Band2Vertical: i = CNF_BAND2VERT; break;
                case TableStyleOverrideValues.Band1Horizontal: i = CNF_BAND1HORZ; break;
                case TableStyleOverrideValues.Band2Horizontal: i = CNF_BAND2HORZ; break;
                case TableStyleOverrideValues.NorthWestCell: i = CNF_NORTHWEST; break;
                case TableStyleOverrideValues.NorthEastCell: i = CNF_NORTHEAST; break;
                case TableStyleOverrideValues.SouthWestCell: i = CNF_SOUTHWEST; break;
                case TableStyleOverrideValues.SouthEastCell: i = CNF_SOUTHEAST; break;
            }
            if (i >= 0)
            {
                mTableConditionalProperties[i] = tsp;
            }
        }
    }
}
