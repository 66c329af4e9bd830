/*
 * Rewrites a spreadsheet formula, tokenized by ExcelFormulaParser, into a target syntax whose
 * references are relative to a copied cell block. The public ConvertFormula hands the tokens to a
 * recursive ConvertFormula. Its function argument decides whether a level reads a function's
 * argument list or one expression. Each nested function, parenthesis, unary minus or exponent gets
 * its own level, which returns an IndexToken saying where its caller resumes. AssembleFunction
 * joins each level's ExpressionElement pieces into target text, using CVNameOf, SplitRange and
 * IsMultipleReference. ConvertRange rebases references and writes ranges with the .. operator.
 */
using System;
using System.Collections.Generic;
using System.Text;

using ExcelFormulaParser;

namespace OpenXmlTools
{
    /// <summary>
    /// Holds no instance state: each conversion lives in parameters and locals, so the one shared
    /// instance from getInstance can serve repeated calls.
    /// </summary>
    class FormulaConverter
    {
        /// <summary>
        /// Written between the two ends of a converted range, e.g. A1..B2 for A1:B2.
        /// IsMultipleReference and SplitRange detect ranges by it, and the listed string functions
        /// refuse arguments containing it.
        /// </summary>
        public const string CV_RANGE_OPERATOR = "..";
        /// <summary>
        /// Created on the first getInstance call and returned by every later one; the private
        /// constructor leaves getInstance as the only way to get an instance.
        /// </summary>
        private static FormulaConverter mFormulaConverter;

        public static FormulaConverter getInstance()
        {
            if (mFormulaConverter == null)
            {
                mFormulaConverter = new FormulaConverter();
            }
            return mFormulaConverter;
        }

        private FormulaConverter() { }

        #region conversion

        /// <summary>
        /// For a shared formula the text comes from the master cell, while this cell's RowOffset
        /// and ColOffset are applied later by ConvertRange, so each copy gets its own shifted
        /// references.
        /// </summary>
        public string ConvertFormula(XFormula xformula, RangeData copiedRange)
        {
            var formulaText = xformula.HasMasterFormula ? xformula.MasterFormula.Formula : xformula.Formula;
            var excelFormula = new ExcelFormula(formulaText);

            // Starts at the first token in top-level mode (empty function name), which reads until
            // a Stop or Argument token or the end of the token list.
            IndexToken indexToken = ConvertFormula(xformula, excelFormula, copiedRange, 0, "");

            return (indexToken != null) ? indexToken.Expression.Value : null;
        }

        /// <summary>
        /// Reads tokens from index as one level, chosen by function. The values "" (top level), "("
        /// (parenthesized group), "_" (one function argument), "-" (unary minus) and "^" (exponent)
        /// read an expression, the last two only up to one operand or nested group. Any other value
        /// is a function name whose arguments are read up to its closing Stop. Returns the index of
        /// the last token this level consumed, which the caller steps past, with the assembled
        /// expression.
        /// </summary>
        private IndexToken ConvertFormula(XFormula xformula, ExcelFormula formula, RangeData copiedRange, int index, string function)
        {
            ExpressionElements cvInvocation = new ExpressionElements();

            // Reached when an operator or opening token is the last token, e.g. a formula ending
            // in ^ or in a lone minus, since the nested call starts past it.
            if (index >= formula.Count)
            {
                throw new FormulaNotSupportedException("Formula index out of bound");
            }

            // Unary minus and exponent bind to a single operand: -A1+B1 becomes (-A1) + B1,
            // because the "-" level stops right after A1.
            bool priority = false;
            if (function == "-" || function == "^")
            {
                priority = true;
            }

            IndexToken indexToken = null;

            int i;
            for (i = index; i < formula.Count; i++)
            {
                ExcelFormulaToken excelToken = formula[i];

                if (priority || function == "" || function == "(" || function == "_")
                {
                    // Stop closes a group or function and Argument ends a "_" argument. Breaking
                    // leaves i on that token, so a "(" or function caller steps past it while a
                    // "_" caller revisits it.
                    if (excelToken.Subtype == ExcelFormulaTokenSubtype.Stop ||
                            excelToken.Type == ExcelFormulaTokenType.Argument)
                    {
                        break;
                    }
                    else if (excelToken.Type == ExcelFormulaTokenType.Function ||
                            excelToken.Type == ExcelFormulaTokenType.Subexpression ||
                            (excelToken.Type == ExcelFormulaTokenType.OperatorPrefix && excelToken.Value == "-"))
                    {
                        string fname = excelToken.Value;
                        if (excelToken.Type == ExcelFormulaTokenType.Subexpression)
                        {
                            // Parenthesized groups run at a "(" level, which AssembleFunction
                            // wraps in parentheses; functions and unary minus run under their own
                            // name.
                            fname = "(";
                        }
                        // The nested level starts after the opening token and returns the index of
                        // the token it ended on; assigning it to i lets the loop's i++ move past
                        // that token.
                        indexToken = ConvertFormula(xformula, formula, copiedRange, i + 1, fname);
                        cvInvocation.Add(indexToken.Expression);
                        i = indexToken.Index;
                        // A "-" or "^" level takes only this one group, so -SUM(A1,B1)*2 negates
                        // just the sum and the * 2 is read by the caller.
                        if (priority)
                        {
                            break;
                        }
                    }
                    else if (excelToken.Type == ExcelFormulaTokenType.OperatorInfix)
                    {
                        if (excelToken.Subtype == ExcelFormulaTokenSubtype.Math ||
                                excelToken.Subtype == ExcelFormulaTokenSubtype.Logical)
                        {
                            if (excelToken.Value == "^")
                            {
                                // The exponent replaces the last collected piece, which becomes
                                // its base: 2^3 becomes EXP(2, 3), and A1^2*3 becomes EXP(A1, 2) *
                                // 3 because the "^" level reads only the 2.
                                if (cvInvocation.Count > 0)
                                {
                                    ExpressionElement caseViewBase = cvInvocation[cvInvocation.Count - 1];
                                    IndexToken powerToken = ConvertFormula(xformula, formula, copiedRange, i + 1, excelToken.Value);
                                    ExpressionElement exp = powerToken.Expression;
                                    cvInvocation[cvInvocation.Count - 1] = new ExpressionElement("EXP(" + caseViewBase + ", " + exp + ")");
                                    i = powerToken.Index;
                                }
                                else
                                {
                                    // A ^ with nothing before it at this level has no base.
                                    throw new FormulaNotSupportedException("Incorrect exponentiation position");
                                }
                            }
                            else
                            {
                                // Other arithmetic and comparison operators are copied as they are
                                // with a space on each side, e.g. A1>=B1 becomes A1 >= B1. They
                                // stay separate pieces that AssembleFunction joins.
                                cvInvocation.Add(new ExpressionElement(" " + excelToken.Value + " "));
                            }

                        }
                        else if (excelToken.Subtype == ExcelFormulaTokenSubtype.Concatenation)
                        {
                            // String joining with & is written as +.
                            cvInvocation.Add(new ExpressionElement(" + "));
                        }
                        else if (excelToken.Subtype == ExcelFormulaTokenSubtype.Intersection)
                        {
                            throw new FormulaNotSupportedException("CaseView does not support the INTERSECTION operator");
                        }
                        else if (excelToken.Subtype == ExcelFormulaTokenSubtype.Union)
                        {
                            throw new FormulaNotSupportedException("CaseView does not support the UNION operator");
                        }
                        else
                        {
                            throw new FormulaNotSupportedException("Unkonwn Error: " + excelToken.Value);
                        }
                    }
                    else if (excelToken.Type == ExcelFormulaTokenType.Operand)
                    {
                        if (excelToken.Subtype == ExcelFormulaTokenSubtype.Range)
                        {
                            // Sheet-qualified references such as Sheet1!A1 are refused.
                            if (excelToken.Value.Contains("!"))
                            {
                                throw new FormulaNotSupportedException("Operator ! is not supported");
                            }

                            // Typed Range so that AssembleFunction can wrap, expand or refuse it;
                            // ConvertRange throws FormulaReferenceOutOfRangeException for cells
                            // outside the copied block.
                            cvInvocation.Add(new ExpressionElement(ConvertRange(excelToken.Value, copiedRange, xformula.RowOffset, xformula.ColOffset),
                                ExpressionType.Range));
                        }
                        else if (excelToken.Subtype == ExcelFormulaTokenSubtype.Number)
                        {
                            cvInvocation.Add(new ExpressionElement(excelToken.Value, ExpressionType.Number));
                        }
                        else if (excelToken.Subtype == ExcelFormulaTokenSubtype.Logical)
                        {
                            // Logical literals become numbers: TRUE in any letter case gives 1,
                            // any other value 0.
                            cvInvocation.Add(new ExpressionElement(excelToken.Value.Equals("TRUE", StringComparison.OrdinalIgnoreCase) ? "1" : "0"));
                        }
                        else if (excelToken.Subtype == ExcelFormulaTokenSubtype.Text)
                        {
                            cvInvocation.Add(new ExpressionElement(Utils.EscapeText(excelToken.Value)));
                        }

                        // Outside a "-" or "^" level reading goes on. Inside one, this operand
                        // completes the level, which ends with i on it for the caller to step
                        // past.
                        if (!priority)
                        {
                            continue;
                        }

                        break;
                    }
                    else if (excelToken.Type == ExcelFormulaTokenType.OperatorPostfix)
                    {
                        if (cvInvocation.Count > 0)
                        {
                            // A trailing % rescales the piece just collected in place, e.g. 50%
                            // becomes 0.5 and A1% becomes A1/100.
                            ApplyPercentageOperation(cvInvocation[cvInvocation.Count - 1]);
                        }
                        else
                        {
                            throw new FormulaNotSupportedException("Incorrect percentage sign position");
                        }
                    }
                    else
                    {
                        // Any other token type at this level is refused, for example a unary +
                        // prefix.
                        throw new FormulaNotSupportedException("Unknown error: " + function);
                    }
                }
                else
                {
                    // Function level: each token is an argument separator, the function's closing
                    // Stop, or the first token of an argument.
                    if (excelToken.Subtype == ExcelFormulaTokenSubtype.Stop)
                    {
                        break;
                    }
                    else if (excelToken.Type == ExcelFormulaTokenType.Argument)
                    {
                        // A comma right after another comma, as in SUM(A1,,B1), records an Empty
                        // piece, which CreateExpression later refuses. A comma straight after the
                        // opening function token adds nothing.
                        if (i - 1 >= 0 && formula[i - 1].Type == ExcelFormulaTokenType.Argument)
                        {
                            cvInvocation.Add(new ExpressionElement());
                        }
                    }
                    else if (excelToken.Type == ExcelFormulaTokenType.Operand ||
                             excelToken.Type == ExcelFormulaTokenType.OperatorPrefix ||
                             excelToken.Type == ExcelFormulaTokenType.Function ||
                             excelToken.Type == ExcelFormulaTokenType.Subexpression)
                    {
                        // Each argument is read by a "_" level that starts at its own first token
                        // and ends on the next comma or Stop. Setting i one before that token
                        // makes the loop revisit it here, where a Stop ends the function.
                        indexToken = ConvertFormula(xformula, formula, copiedRange, i, "_");
                        cvInvocation.Add(indexToken.Expression);
                        i = indexToken.Index - 1;
                    }
                    else
                    {
                        throw new FormulaNotSupportedException("Unknown error: " + function);
                    }

                }
            }

            // The pieces become one expression for this level; i, the last token consumed, is the
            // caller's resume point.
            ExpressionElement exp1 = AssembleFunction(function, cvInvocation);

            return new IndexToken(i, exp1);
        }

        /// <summary>
        /// Changes the element in place. A Number is divided exactly as a decimal in invariant
        /// culture, e.g. 12.5 becomes 0.125; any other text gets /100 appended.
        /// </summary>
        private static void ApplyPercentageOperation(ExpressionElement e)
        {
            if (e.Type == ExpressionType.Number)
            {
                Decimal num;
                num = Convert.ToDecimal(e.Value, System.Globalization.CultureInfo.InvariantCulture);
                num = num / 100;

                e.Value = num.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                e.Value = e.Value + "/100";
            }

        }

        /// <summary>
        /// Turns one level's pieces into a single element according to the level's mode or function
        /// name. In the expression modes the operators are already pieces, so they are joined with
        /// no separator; for a function each piece is one argument. Unknown names throw
        /// FormulaNotSupportedException. A call with no arguments, such as SUM(), makes
        /// CreateExpression throw InvalidOperationException.
        /// </summary>
        private static ExpressionElement AssembleFunction(string function, ExpressionElements elements)
        {
            ExpressionElement ret = null;

            switch (function)
            {
                case "_":
                    if (elements.Count > 1)
                    {
                        // An argument built from several pieces is parenthesized: A1, " + " and 2
                        // give (A1 + 2). A single piece keeps its value and type, so a lone range
                        // still reaches the enclosing function as a Range.
                        ret = elements.CreateExpression("(", "", ")");
                    }
                    else
                    {
                        ret = elements.CreateExpression("", "", "");
                    }
                    break;
                case "-":
                    // -A1 becomes (-A1).
                    ret = elements.CreateExpression("(-", "", ")");
                    break;
                case "^":
                case "":
                    // Top-level and exponent pieces are joined as they stand, and a single piece
                    // keeps its type.
                    ret = elements.CreateExpression("", "", "");
                    break;
                case "LOG10":
                case "LOG":
                    // One argument gives LOG(x). With a base, LOG(A1,10) gives LOG(A1) and
                    // LOG(A1,2) gives LOG(A1)/LOG(2); only a literal 10 typed Number is taken as
                    // base ten.
                    if (elements.Count == 1)
                    {
                        ret = elements.CreateExpression("LOG(", "", ")");
                    }
                    else
                    {
                        ExpressionElement op1 = elements[0];
                        ExpressionElement op2 = elements[1];

                        if (op2.Type == ExpressionType.Number && op2.Value == "10")
                            ret = new ExpressionElement("LOG(" + op1 + ")");
                        else 
                            ret = new ExpressionElement("LOG(" + op1 + ")" + "/LOG(" + op2 + ")");
                    }
                    break;
                case "(":
                    ret = elements.CreateExpression("(", "", ")");
                    break;
                case "SUM":
                    // Multi-cell ranges are wrapped in SUM while other arguments are added. With
                    // the block starting at A1, SUM(A1:A3,B1) becomes (SUM(A1..A3) + B1).
                    ret = elements.CreateExpression("(", " + ", ")", 
                        x => IsMultipleReference(x) ? "SUM(" + x + ")" : x);
                    break;
                case "PRODUCT":
                    // Ranges are expanded cell by cell with the same * delimiter: PRODUCT(A1:B2)
                    // becomes (A1 * B1 * A2 * B2).
                    ret = elements.CreateExpression("(", " * ", ")", 
                        x => SplitRange(x, " * "));
                    break;
                case "NOT":
                    // NOT(A1) becomes ~(A1).
                    ret = elements.CreateExpression("~(", "", ")");
                    break;
                case "AND":
                    // AND(A1:A2,B1) becomes (A1 & A2 & B1); OR builds the same shape with |.
                    ret = elements.CreateExpression("(", " & ", ")", 
                        x => SplitRange(x, " & "));
                    break;
                case "OR":
                    ret = elements.CreateExpression("(", " | ", ")", 
                        x => SplitRange(x, " | "));
                    break;
                case "CONCATENATE":
                    // Arguments are joined with +, the same operator the & token becomes.
                    ret = elements.CreateExpression("(", " + ", ")");
                    break;
                case "MAX":
                case "MIN":
                    // A single argument that is not a multi-cell range is returned as is, e.g.
                    // MAX(A1) gives A1. Otherwise ranges are expanded, so MIN(A1:A2,B1) gives
                    // MIN(A1, A2, B1).
                    if (elements.Count == 1 &&
                        ((elements[0].Type == ExpressionType.Range && !IsMultipleReference(elements[0])) ||
                         !(elements[0].Type == ExpressionType.Range)))
                    {
                        ret = elements[0];
                    }
                    else
                    {
                        ret = elements.CreateExpression(function + "(", ", ", ")", x => SplitRange(x, ", "));
                    }
                    break;
                case "PROPER":
                    // Only the first argument is used: PROPER(A1) becomes TITLE(A1, 1).
                    ret = new ExpressionElement("TITLE(" + elements[0] + ", 1)");
                    break;
                case "STDEV":
                case "AVERAGE":
                case "MEDIAN":
                    // The argument must be a single piece typed Range, so AVERAGE(A1:A3) passes
                    // but AVERAGE(A1:A3,B1) or AVERAGE(A1+1) throw.
                    if (elements.Count != 1 || (elements[0].Type != ExpressionType.Range))
                    {
                        throw new FormulaNotSupportedException("Only a singe range is allowed in the " + function + " function");
                    }

                    // A multi-cell range gets the renamed function, e.g. STDEV(A1:A3) gives
                    // STDDEV(A1..A3). A single cell, as in AVERAGE(A1), is returned without a
                    // function.
                    ret = elements.CreateExpression("", "", "", x =>
                        {
                            return IsMultipleReference(x) ? CVNameOf(function) + "(" + x + ")" : x;
                        });
                    break;
                case "LOWER":
                case "RIGHT":
                case "UPPER":
                case "POWER":
                case "MOD":
                case "MID":
                case "ABS":
                case "LEN":
                case "IF":
                case "CHOOSE":
                case "LEFT":
                case "CHAR":
                case "TRIM":
                case "CODE":
                    // Renamed through CVNameOf, with arguments joined by ", ". An argument that is
                    // itself a multi-cell range throws. IF(A1>0,1,2) becomes IIF((A1 > 0), 1, 2).
                    ret = elements.CreateExpression(CVNameOf(function) + "(",
                        ", ", ")", x =>
                        {
                            if (x.IndexOf(CV_RANGE_OPERATOR) >= 0)
                            {
                                throw new FormulaNotSupportedException("CaseView does not support excel range for function " + function);
                            }

                            return x;
                        });
                    break;
                case "COUNTIF":
                    // Requires exactly two arguments, the first a range piece. They are joined
                    // with a bare comma, e.g. COUNTIF(A1:A5,1) gives COUNTIF(A1..A5,1).
                    if ((elements.Count != 2) || (elements[0].Type != ExpressionType.Range))
                    {
                        throw new FormulaNotSupportedException("Function " + function + " must have two parameters and first parameter must be a range of cell");
                    }

                    ret = elements.CreateExpression(CVNameOf(function) + "(", ",", ")");
                    break;
                default:
                    throw new FormulaNotSupportedException("Function \"" + function + "\" is not supported");
            }

            return ret;
        }

        /// <summary>
        /// Maps function names that differ in the target syntax. POWER maps to EXP, the same form
        /// the ^ operator produces, and names not listed are returned unchanged.
        /// </summary>
        private static string CVNameOf(string excelFunctionName)
        {
            switch (excelFunctionName)
            {
                case "IF":
                    return "IIF";
                case "CHAR":
                    return "CHR";
                case "STDEV":
                    return "STDDEV";
                case "CODE":
                    return "ASC";
                case "LEN":
                    return "LENGTH";
                case "POWER":
                    return "EXP";
            };

            return excelFunctionName;
        }

        /// <summary>
        /// True only for a Range piece spanning several cells, i.e. one that ConvertRange wrote
        /// with the .. operator; a single-cell reference or a number gives false.
        /// </summary>
        private static bool IsMultipleReference(ExpressionElement element)
        {
            return element.Type == ExpressionType.Range && IsMultipleReference(element.Value);
        }
        
        private static bool IsMultipleReference(string range)
        {
            return range.IndexOf(CV_RANGE_OPERATOR) >= 0;
        }

        /// <summary>
        /// Expands a converted range into every cell it covers, row by row and column by column
        /// within a row, joined by delim: A1..B2 gives A1, B1, A2, B2. Text without .. is returned
        /// unchanged.
        /// </summary>
        public static string SplitRange(string range, string delim = ", ")
        {
            string[] cells = range.Split(new string[] { CV_RANGE_OPERATOR }, StringSplitOptions.None);
            if (cells.Length <= 1)
            {
                return range;
            }

            int firstRow, firstCol, lastRow, lastCol;
            Utils.ReferenceToIndex(cells[0], out firstRow, out firstCol);
            Utils.ReferenceToIndex(cells[1], out lastRow, out lastCol);

            string returnString = "";
            for (int i = firstRow; i <= lastRow; i++)
            {
                for (int j = firstCol; j <= lastCol; j++)
                {
                    // The delimiter follows every cell but the last.
                    returnString += Utils.IndexToLetter(j) + i + 
                                        (((i == lastRow) && (j == lastCol)) ? "" : delim);
                }
            }

            return returnString;
        }

        #endregion

        #region references

        /// <summary>
        /// Adds the shared formula's offset to the relative parts of each end of an A1 or A1:B2
        /// reference, then shifts every part so that the top-left of the copied range becomes A1.
        /// For example, with the copy starting at C3, D5 and $D$5 become B3. Dollar signs are
        /// stripped.
        /// </summary>
        public static string ConvertRange(string excelRange,
            RangeData copiedRange, int rowOffset, int colOffset)
        {
            //split the excel range to get the start and the end of it
            string[] splitExcelRange = excelRange.Split(new char[] { ':' });

            /* the split must produce 2 or one substring, otherwise something wrong has happened */
            if (splitExcelRange.Length == 0 || splitExcelRange.Length > 2)
            {
                // Splitting on ':' gives at least one part, so only text with two or more colons
                // is refused here; this is the system NotSupportedException.
                throw new NotSupportedException("Cannot recognize range");
            }

            //for each part of the range
            //apply the offset, check if the copied cells are out of range
            //then adjust the formula reference
            for (int i = 0; i < splitExcelRange.Length; i++)
            {
                //convert the symbolic representation in an array of indexes
                int row;
                int col;
                // Parts that ReferenceToIndex cannot read are left as they are, without shifting
                // or bounds checking.
                if (Utils.ReferenceToIndex(splitExcelRange[i], out row, out col))
                {
                    // The shared formula's offset moves the relative parts only, as a fill does.
                    splitExcelRange[i] = Utils.removeDollarSigns(Utils.offsetReference(splitExcelRange[i], rowOffset, colOffset));
                    // The dollar signs are already removed, so the re-read row and column are the
                    // shifted sheet position that the bounds test needs.
                    Utils.ReferenceToIndex(splitExcelRange[i], out row, out col);

                    // Bounds are inclusive: with StartRow 3 and EndRow 10, rows 3 through 10 pass
                    // and row 2 fails.
                    if (row < copiedRange.StartRow || row > copiedRange.EndRow ||
                        col < copiedRange.StartCol || col > copiedRange.EndCol)
                    {
                        // Raised for any end of the reference outside the block, so a range that
                        // only partly overlaps the block fails too.
                        throw new FormulaReferenceOutOfRangeException("formula reference out of bound");
                    }
                    
                    /* adjust the references for the copied range
                     */
                    splitExcelRange[i] = Utils.offsetReference(
                        splitExcelRange[i],
                        -copiedRange.StartRow + 1,
                        -copiedRange.StartCol + 1);
                }
            }
            
            //remove the absolute symbols
            if (splitExcelRange.Length != 2)
            {
                //not an actual range
                return Utils.removeDollarSigns(splitExcelRange[0]);
            }
            else
            {
                // Both ends are rejoined with ..: with the block starting at B2, B3:C4 becomes
                // A2..B3.
                return Utils.removeDollarSigns(splitExcelRange[0]) + CV_RANGE_OPERATOR +
                            Utils.removeDollarSigns(splitExcelRange[1]);
            }
        }
        #endregion



        #region inner classes
        /// <summary>
        /// Ordered pieces collected by one conversion level; CreateExpression joins them into a
        /// single element.
        /// </summary>
        private class ExpressionElements
        {
            private List<ExpressionElement> mElements = new List<ExpressionElement>();

            public void Add(ExpressionElement element)
            {
                mElements.Add(element);
            }

            public void RemoveAt(int index)
            {
                mElements.RemoveAt(index);
            }

            public int Count
            {
                get
                {
                    return mElements.Count;
                }
            }

            /// <summary>
            /// With one piece, returns a copy wrapped in prefix and suffix. The copy keeps the
            /// piece's type when both are empty and no delegate ran, so lone ranges and numbers
            /// stay recognizable to the level above. With several pieces, writes the prefix, each
            /// piece with infix between, then the suffix, as a General element. Any Empty piece
            /// throws, as does an empty list.
            /// </summary>
            public ExpressionElement CreateExpression(string prefix, string infix, string suffix, RangeDelegate rangeDelegate = null)
            {
                if (mElements.Count <= 0)
                {
                    throw new InvalidOperationException("cannot create expression with no elements");
                }

                if (mElements.Count == 1)
                {
                    // Copying leaves the stored piece unchanged.
                    ExpressionElement element = new ExpressionElement(mElements[0]);
                    if (element.IsEmptyElement)
                    {
                        throw new InvalidOperationException("Expression contains empty elements");
                    }

                    string mElementValue = mElements[0].Value;
                    if ((mElements[0].Type == ExpressionType.Range) && (rangeDelegate != null))
                    {
                        mElementValue = rangeDelegate(mElementValue);      // already checks for null
                        element.Type = ExpressionType.General;
                    }

                    // For example, prefix ( and suffix ) around A1 give (A1), and the type becomes
                    // General.
                    element.Value = (prefix != null ? prefix : "") + mElementValue + (suffix != null ? suffix : "");
                    if ((prefix != null && prefix.Length != 0) || suffix != null && suffix.Length != 0)
                    {
                        element.Type = ExpressionType.General;
                    }

                    return element;
                }

                StringBuilder sb = new StringBuilder();

                sb.Append((prefix != null ? prefix : ""));
                for (int i = 0; i < mElements.Count; i++)
                {
                    if (mElements[i].IsEmptyElement)
                    {
                        throw new InvalidOperationException("Expression contains empty elements");
                    }

                    // The delegate rewrites only Range pieces; numbers, text and built expressions
                    // are appended through ToString.
                    if ((rangeDelegate != null) && (mElements[i].Type == ExpressionType.Range))        // already checks for null
                    {
                        sb.Append(rangeDelegate(mElements[i].Value));
                    }
                    else
                    {
                        sb.Append(mElements[i]);
                    }

                    if (infix != null && i != mElements.Count - 1)
                    {
                        sb.Append(infix);
                    }
                }
                sb.Append((suffix != null ? suffix : ""));

                return new ExpressionElement(sb.ToString());
            }

            public ExpressionElement this[int i]
            {
                get
                {
                    return mElements[i];
                }
                set
                {
                    mElements[i] = value;
                }
            }
        }

        /// <summary>
        /// A piece of target text plus a type that tells AssembleFunction whether it is a range, a
        /// number, a missing argument or anything else.
        /// </summary>
        private class ExpressionElement
        {
            private string value = "";
            private ExpressionType type = ExpressionType.General;

            public string Value
            {
                get
                {
                    return this.value;
                }
                set
                {
                    this.value = value;
                }
            }

            public ExpressionType Type
            {
                get
                {
                    return this.type;
                }
                set
                {
                    type = value;
                }
            }

            /// <summary>
            /// True only while the element is still as the parameterless constructor, or a copy of
            /// null, made it. The function level uses this for a missing argument between two
            /// commas.
            /// </summary>
            public bool IsEmptyElement
            {
                get
                {
                    return (type == ExpressionType.Empty && value == "");
                }

            }

            public ExpressionElement()
            {
                type = ExpressionType.Empty;
            }

            /// <summary>
            /// Copies value and type; a null source gives an Empty element.
            /// </summary>
            public ExpressionElement(ExpressionElement element) : this()
            {
                if (element != null)
                {
                    this.value = element.value;
                    this.type = element.type;
                }
            }

            /// <summary>
            /// Typed General by the field initializer.
            /// </summary>
            public ExpressionElement(string value)
            {
                this.value = value;
            }

            public ExpressionElement(string value, ExpressionType type)
            {
                this.value = value;
                this.type = type;
            }

            /// <summary>
            /// Lets elements be concatenated straight into strings, as the EXP and LOG forms do.
            /// </summary>
            public override string ToString()
            {
                return Value;
            }
        }

        /// <summary>
        /// Range marks converted cell references, and Number marks numeric literals, used by the %
        /// rescaling and the LOG base check. Empty marks a missing argument, and General covers all
        /// other text.
        /// </summary>
        enum ExpressionType
        {
            Range,
            Number,
            Empty,
            General
        }

        /// <summary>
        /// Rewrites the text of a Range piece; CreateExpression calls it only for pieces of that
        /// type.
        /// </summary>
        private delegate string RangeDelegate(string range);

        /// <summary>
        /// Pairs a level's result with the index of the last token it consumed, so the caller can
        /// continue from the following token.
        /// </summary>
        private class IndexToken
        {
            private int index;
            private ExpressionElement expression;

            public int Index
            {
                get
                {
                    return this.index;
                }
                set
                {
                    index = value;
                }
            }

            public ExpressionElement Expression
            {
                get
                {
                    return this.expression;
                }
                set
                {
                    expression = value;
                }
            }

            public IndexToken() { }

            public IndexToken(int index, ExpressionElement expression)
            {
                this.index = index;
                this.expression = expression;
            }
        }
        #endregion
    }

    /// <summary>
    /// Thrown by ConvertRange when a reference lands outside the copied block.
    /// </summary>
    class FormulaReferenceOutOfRangeException : Exception
    {
        public FormulaReferenceOutOfRangeException()
        {
        }

        public FormulaReferenceOutOfRangeException(string message) : base(message)
        {
        }
    }
}
