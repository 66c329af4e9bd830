using System;
using System.Collections.Generic;
using System.Globalization;

namespace ExcelFormulaParser
{
    /// <summary>
    /// Excel formula tokenizer
    /// </summary>
    public enum ExcelFormulaTokenType
    {
        /// <summary>
        /// Token kinds a formula splits into; Subexpression and Function pair with the Start and
        /// Stop subtypes.
        /// </summary>
        Noop,
        Operand,
        Function,
        Subexpression,
        Argument,
        OperatorPrefix,
        OperatorInfix,
        OperatorPostfix,
        Whitespace,
        Unknown
    }

    /// <summary>
    /// Refines a token type; Nothing marks tokens that need no subtype.
    /// </summary>
    public enum ExcelFormulaTokenSubtype
    {
        Nothing,
        Start,
        Stop,
        Text,
        Number,
        Logical,
        Error,
        Range,
        Math,
        Concatenation,
        Intersection,
        Union
    }

    /// <summary>
    /// One piece of a formula: its text, its type and its subtype.
    /// </summary>
    public class ExcelFormulaToken
    {
        /// <summary>
        /// The token's text: a function's name on its Start token, text operands without their
        /// quotes.
        /// </summary>
        public string Value { get; }

        public ExcelFormulaTokenType Type { get; }

        public ExcelFormulaTokenSubtype Subtype { get; }

        internal ExcelFormulaToken(string value, ExcelFormulaTokenType type, ExcelFormulaTokenSubtype subtype)
        {
            Value = value;
            Type = type;
            Subtype = subtype;
        }
    }

    /// <summary>
    /// Splits an A1-style formula, with or without its leading "=", into tokens read left to
    /// right. Functions and parenthesised subexpressions come as Start and Stop pairs; white
    /// space is dropped unless it stands between two operands, where it is the intersection
    /// operator. An array constant such as {1,2} becomes one Unknown token.
    /// </summary>
    public class ExcelFormula
    {
        private const string Operators = "+-*/^&=<>%";
        private static readonly string[] Errors =
        {
            "#NULL!", "#DIV/0!", "#VALUE!", "#REF!", "#NAME?", "#NUM!", "#N/A", "#GETTING_DATA",
            "#SPILL!", "#CALC!"
        };

        private List<ExcelFormulaToken> mTokens = new List<ExcelFormulaToken>();

        /// <summary>
        /// Throws FormatException for unbalanced parentheses or an unclosed quote.
        /// </summary>
        public ExcelFormula(string formula)
        {
            // Open functions and subexpressions, innermost last.
            var open = new Stack<ExcelFormulaTokenType>();
            int pos = (formula.StartsWith("=")) ? 1 : 0;

            while (pos < formula.Length)
            {
                char c = formula[pos];

                if (Char.IsWhiteSpace(c))
                {
                    while (pos < formula.Length && Char.IsWhiteSpace(formula[pos]))
                    {
                        pos++;
                    }
                    if (EndsOperand() && pos < formula.Length && StartsOperand(formula[pos]))
                    {
                        Add(" ", ExcelFormulaTokenType.OperatorInfix, ExcelFormulaTokenSubtype.Intersection);
                    }
                }
                else if (c == '"')
                {
                    int end = QuoteEnd(formula, pos);
                    string text = formula.Substring(pos + 1, end - pos - 1).Replace("\"\"", "\"");
                    Add(text, ExcelFormulaTokenType.Operand, ExcelFormulaTokenSubtype.Text);
                    pos = end + 1;
                }
                else if (c == '(')
                {
                    Add("(", ExcelFormulaTokenType.Subexpression, ExcelFormulaTokenSubtype.Start);
                    open.Push(ExcelFormulaTokenType.Subexpression);
                    pos++;
                }
                else if (c == ')')
                {
                    if (open.Count == 0)
                    {
                        throw new FormatException("Unmatched ')' in formula: " + formula);
                    }
                    Add(")", open.Pop(), ExcelFormulaTokenSubtype.Stop);
                    pos++;
                }
                else if (c == ',')
                {
                    // A comma separates arguments inside a function; anywhere else it is the
                    // union operator, as in SUM((A1,B1)).
                    if (open.Count > 0 && open.Peek() == ExcelFormulaTokenType.Function)
                    {
                        Add(",", ExcelFormulaTokenType.Argument, ExcelFormulaTokenSubtype.Nothing);
                    }
                    else
                    {
                        Add(",", ExcelFormulaTokenType.OperatorInfix, ExcelFormulaTokenSubtype.Union);
                    }
                    pos++;
                }
                else if (c == '{')
                {
                    int end = formula.IndexOf('}', pos);
                    if (end < 0)
                    {
                        throw new FormatException("Unclosed '{' in formula: " + formula);
                    }
                    Add(formula.Substring(pos, end - pos + 1), ExcelFormulaTokenType.Unknown, ExcelFormulaTokenSubtype.Nothing);
                    pos = end + 1;
                }
                else if (c == '%')
                {
                    Add("%", ExcelFormulaTokenType.OperatorPostfix, ExcelFormulaTokenSubtype.Math);
                    pos++;
                }
                else if (c == '+' || c == '-')
                {
                    // After a value the sign is an infix operator, elsewhere a prefix one.
                    ExcelFormulaToken last = Last();
                    if (EndsOperand() || (last != null && last.Type == ExcelFormulaTokenType.OperatorPostfix))
                    {
                        Add(c.ToString(), ExcelFormulaTokenType.OperatorInfix, ExcelFormulaTokenSubtype.Math);
                    }
                    else
                    {
                        Add(c.ToString(), ExcelFormulaTokenType.OperatorPrefix, ExcelFormulaTokenSubtype.Math);
                    }
                    pos++;
                }
                else if (c == '*' || c == '/' || c == '^')
                {
                    Add(c.ToString(), ExcelFormulaTokenType.OperatorInfix, ExcelFormulaTokenSubtype.Math);
                    pos++;
                }
                else if (c == '&')
                {
                    Add("&", ExcelFormulaTokenType.OperatorInfix, ExcelFormulaTokenSubtype.Concatenation);
                    pos++;
                }
                else if (c == '=' || c == '<' || c == '>')
                {
                    string op = c.ToString();
                    if (c != '=' && pos + 1 < formula.Length && (formula[pos + 1] == '=' || (c == '<' && formula[pos + 1] == '>')))
                    {
                        op += formula[pos + 1];
                    }
                    Add(op, ExcelFormulaTokenType.OperatorInfix, ExcelFormulaTokenSubtype.Logical);
                    pos += op.Length;
                }
                else
                {
                    pos = ReadWord(formula, pos, open);
                }
            }

            if (open.Count > 0)
            {
                throw new FormatException("Unclosed '(' in formula: " + formula);
            }
        }

        public int Count
        {
            get
            {
                return mTokens.Count;
            }
        }

        public ExcelFormulaToken this[int index]
        {
            get
            {
                return mTokens[index];
            }
        }

        /// <summary>
        /// Reads an error, a function name, a number, TRUE or FALSE, or a reference (cell, range,
        /// name, sheet-qualified) starting at pos, and returns the position after it.
        /// </summary>
        private int ReadWord(string formula, int pos, Stack<ExcelFormulaTokenType> open)
        {
            foreach (string error in Errors)
            {
                if (string.Compare(formula, pos, error, 0, error.Length, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    Add(error, ExcelFormulaTokenType.Operand, ExcelFormulaTokenSubtype.Error);
                    return pos + error.Length;
                }
            }

            int start = pos;
            while (pos < formula.Length)
            {
                char c = formula[pos];
                if (c == '\'')
                {
                    // A quoted sheet name such as 'My Sheet'!A1 may hold any character.
                    pos = QuoteEnd(formula, pos) + 1;
                }
                else if (c == '[')
                {
                    // Workbook indexes and table references: [1]Sheet1!A1, Table1[[#All],[Col]].
                    int depth = 0;
                    do
                    {
                        if (formula[pos] == '[')
                        {
                            depth++;
                        }
                        else if (formula[pos] == ']')
                        {
                            depth--;
                        }
                        pos++;
                    }
                    while (depth > 0 && pos < formula.Length);
                }
                else if ((c == '+' || c == '-') && IsMantissa(formula.Substring(start, pos - start)))
                {
                    // The sign of an exponent, as in 1E+3.
                    pos++;
                }
                else if (Char.IsWhiteSpace(c) || Operators.IndexOf(c) >= 0 || "(),;{}\"".IndexOf(c) >= 0)
                {
                    break;
                }
                else
                {
                    pos++;
                }
            }

            if (pos == start)
            {
                // A stray character such as ';' that begins nothing.
                Add(formula[pos].ToString(), ExcelFormulaTokenType.Unknown, ExcelFormulaTokenSubtype.Nothing);
                return pos + 1;
            }

            string word = formula.Substring(start, pos - start);
            double number;

            if (pos < formula.Length && formula[pos] == '(')
            {
                Add(word, ExcelFormulaTokenType.Function, ExcelFormulaTokenSubtype.Start);
                open.Push(ExcelFormulaTokenType.Function);
                pos++;
            }
            else if (word.Equals("TRUE", StringComparison.OrdinalIgnoreCase) ||
                    word.Equals("FALSE", StringComparison.OrdinalIgnoreCase))
            {
                Add(word, ExcelFormulaTokenType.Operand, ExcelFormulaTokenSubtype.Logical);
            }
            else if ((Char.IsDigit(word[0]) || word[0] == '.') &&
                    double.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                Add(word, ExcelFormulaTokenType.Operand, ExcelFormulaTokenSubtype.Number);
            }
            else
            {
                Add(word, ExcelFormulaTokenType.Operand, ExcelFormulaTokenSubtype.Range);
            }
            return pos;
        }

        /// <summary>
        /// Whether text is a number up to an exponent mark, such as 1E or 2.5e.
        /// </summary>
        private static bool IsMantissa(string text)
        {
            double number;
            return text.Length > 1 && (Char.IsDigit(text[0]) || text[0] == '.') &&
                (text.EndsWith("E") || text.EndsWith("e")) &&
                double.TryParse(text.Substring(0, text.Length - 1), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out number);
        }

        /// <summary>
        /// Index of the quote that closes the one at pos; a doubled quote stays inside.
        /// </summary>
        private static int QuoteEnd(string formula, int pos)
        {
            char quote = formula[pos];
            for (int i = pos + 1; i < formula.Length; i++)
            {
                if (formula[i] == quote)
                {
                    if (i + 1 < formula.Length && formula[i + 1] == quote)
                    {
                        i++;
                    }
                    else
                    {
                        return i;
                    }
                }
            }
            throw new FormatException("Unclosed quote in formula: " + formula);
        }

        /// <summary>
        /// Whether the last token ends an operand: a value, or the stop of a function or
        /// subexpression.
        /// </summary>
        private bool EndsOperand()
        {
            ExcelFormulaToken last = Last();
            return last != null &&
                (last.Type == ExcelFormulaTokenType.Operand || last.Subtype == ExcelFormulaTokenSubtype.Stop);
        }

        /// <summary>
        /// Whether c can begin an operand, a function or a subexpression.
        /// </summary>
        private static bool StartsOperand(char c)
        {
            return Operators.IndexOf(c) < 0 && "),;}".IndexOf(c) < 0;
        }

        private ExcelFormulaToken Last()
        {
            return (mTokens.Count > 0) ? mTokens[mTokens.Count - 1] : null;
        }

        private void Add(string value, ExcelFormulaTokenType type, ExcelFormulaTokenSubtype subtype)
        {
            mTokens.Add(new ExcelFormulaToken(value, type, subtype));
        }
    }
}
