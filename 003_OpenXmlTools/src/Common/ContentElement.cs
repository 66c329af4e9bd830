/*
 * Base class for body content wrappers. Each one keeps a back-pointer to its enclosing wrapper. It
 * finds the nearest paragraph, cell, row or table ancestor by walking the Parent links and caches
 * what it finds. ApplyConditionalStyle uses those ancestors to merge the cnfStyle masks of
 * paragraph, cell and row, and filters the result with the table's own properties. It then reads
 * the table style's conditional property entry for each slot that stays selected. Content outside
 * a table stops at the first check, and any exception during the merge is swallowed.
 */
using DocumentFormat.OpenXml;
using System;
using DocumentFormat.OpenXml.Wordprocessing;
using System.Runtime.InteropServices;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;
using DocumentFormat.OpenXml.Packaging;

namespace OpenXmlTools.Common
{
    // Class to marshal the overall content of a document
    // ContentElements use backward pointers

    [ComVisible(false)]
    public class ContentElement : OpenXmlElementCommon
    {
        public ContentElement () {}
        public ContentElement (CommonPart cp)
        {
            mCommon = cp;
        }

        /// <summary>
        /// Null means there is no enclosing wrapper, and GetParent stops walking there.
        /// </summary>
        protected OpenXmlElementWrapper mParent = null;

        public OpenXmlElementWrapper Parent
        {
            get{return mParent;}
        }

        /// <summary>
        /// Walks up from the immediate parent and compares exact runtime types, so an instance of a
        /// subclass of t does not match. Returns null when no ancestor has that type.
        /// </summary>
        private OpenXmlElementWrapper GetParent(Type t)
        {
            for (OpenXmlElementWrapper ew = mParent; ew != null; ew = ew.Parent)
            {
                if (ew.GetType() == t)
                {
                    return ew;
                }
            }
            return null;
        }

        private ParaWrapperImpl mParentPara = null;
        public ParaWrapperImpl ParentPara
        {
            get
            {
                if (null == mParentPara)
                {
                    // Only a found ancestor is cached. A null result is not stored, so the search
                    // repeats on every call for content with no such ancestor.
                    return mParentPara = (ParaWrapperImpl)GetParent(typeof(ParaWrapperImpl));
                }
                return mParentPara;
            }
        }

        private TableCellWrapperImpl mParentCell = null;
        public TableCellWrapperImpl ParentCell
        {
            get
            {
                if (null == mParentCell)
                {
                    return mParentCell = (TableCellWrapperImpl)GetParent(typeof(TableCellWrapperImpl));
                }
                return mParentCell;
            }
        }

        private TableWrapperImpl mParentTable = null;
        public TableWrapperImpl ParentTable
        {
            get
            {
                if (null == mParentTable)
                {
                    return mParentTable = (TableWrapperImpl)GetParent(typeof(TableWrapperImpl));
                }
                return mParentTable;
            }
        }

        private TableRowWrapperImpl mParentRow = null;
        public TableRowWrapperImpl ParentRow
        {
            get
            {
                if (null == mParentRow)
                {
                    return mParentRow = (TableRowWrapperImpl)GetParent(typeof(TableRowWrapperImpl));
                }
                return mParentRow;
            }
        }

        /*
           Agregation of whatever conditional formating has been applied directly to elements
           which followsa a given table style.
         */
        public void ApplyConditionalStyle()
        {
            // Content with no enclosing table has nothing to apply, so it returns before any mask
            // work.
            if (ParentTable == null) return;
            try 
            {
                // The three masks are ORed together. For example, a paragraph cnfStyle of 0x800
                // (first row) and a cell cnfStyle of 0x80 (first vertical band) combine to 0x880.
                ConditionalMask mask = new ConditionalMask();

                ParaPrImpl paraProps = ParentPara != null ? ParentPara.GetProperties() : null;
                if (paraProps != null && paraProps.CNFStyle != null) {
                    mask.Combine(paraProps.CNFStyle);
                }

                TableCellPrImpl cellProps = ParentCell != null ? ParentCell.GetProperties() : null;
                if (cellProps != null && cellProps.CNFStyle != null)
                {
                    mask.Combine(cellProps.CNFStyle);
                }

                TableRowPrImpl rowProps = ParentRow != null ? ParentRow.GetProperties() : null;
                if (rowProps != null && rowProps.CNFStyle != null)
                {
                    mask.Combine(rowProps.CNFStyle);
                }

                // A zero mask means no conditional formatting applies, so the table style is not
                // even looked up.
                if (mask.Mask != 0)
                {
                    // GetStyle returns null for an unknown style id. The first selected slot then
                    // raises an exception, which the catch below absorbs.
                    StyleWrapper tableStyleWrapper = mCommon.Styles.GetStyle(ParentTable.StyleId);

                    // TableMask works on a copy and clears the bits the table's properties switch
                    // off. GetApplicationArray then turns the surviving bits into the 12 slot
                    // positions used by TableConditionalProperties.
                    bool [] apply = 
                        StyleWrapper.GetApplicationArray(StyleWrapper.TableMask( mask, ParentTable.GetProperties()) );

                    for (int i = 0; i < apply.Length; i++)
                    {
                        if (apply[i])
                        {
                            TableStyleProperties tblStyleProps = 
                                tableStyleWrapper.TableConditionalProperties[i];
                        }
                    } 
                }
            } 
            catch (Exception) { }
        }

        /// <summary>
        /// Type names that the parser stores next to each element, so COM callers can test an
        /// element's kind by string.
        /// </summary>
        public static readonly string TYPE_PARA  = "Paragraph";
        public static readonly string TYPE_TABLE = "Table";
        public static readonly string TYPE_RUN   = "Run";
        public static readonly string TYPE_ROW   = "Row";
        public static readonly string TYPE_CELL  = "Cell";
    }
}
