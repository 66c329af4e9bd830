using System;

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

}
