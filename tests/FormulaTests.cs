/*
 * Checks two things: the token stream ExcelFormula produces, as rendered by Tokens, and the text
 * FormulaConverter.ConvertFormula returns for a cell in a copied range. Conversion runs by
 * reflection. Unless a test builds its own XFormula, the cell sits at the range's start, and every
 * reference is rebased against that start.
 */
using System;
using System.Reflection;
using ExcelFormulaParser;
using OpenXmlTools;
using Xunit;

/// <summary>
/// Job D: the formula tokenizer, and FormulaConverter's CaseView text for a cell of a copied range.
/// </summary>
public class FormulaTests
{
    /// <summary>
    /// The tokens as "[Value] Type Subtype", joined by " | ".
    /// </summary>
    static string Tokens(string formula)
    {
        var excelFormula = new ExcelFormula(formula);
        var tokens = new string[excelFormula.Count];
        for (int i = 0; i < excelFormula.Count; i++)
        {
            // Whitespace in a formula yields no token of its own, as the expected lists show.
            tokens[i] = "[" + excelFormula[i].Value + "] " + excelFormula[i].Type + " " + excelFormula[i].Subtype;
        }
        return string.Join(" | ", tokens);
    }

    /// <summary>
    /// FormulaConverter is internal to the library (its caller is CellWrapperImpl.CaseViewFormula),
    /// so it is reached by reflection; its exceptions come through unwrapped.
    /// </summary>
    static string Convert(string formula, RangeData copiedRange)
    {
        // With RangeData(2, 2, 4, 4) the cell is placed at B2, so a reference to B2 converts to
        // A1.
        return Convert(new XFormula(formula, copiedRange.StartRow, copiedRange.StartCol), copiedRange);
    }

    static string Convert(XFormula cell, RangeData copiedRange)
    {
        Type type = typeof(XFormula).Assembly.GetType("OpenXmlTools.FormulaConverter");
        // getInstance is invoked with no target and no arguments, so it is static and
        // parameterless; its result is the object ConvertFormula runs on.
        object converter = type.GetMethod("getInstance").Invoke(null, null);
        // DoNotWrapExceptions lets a converter exception surface as its own type instead of a
        // TargetInvocationException, so the refusal test can compare type names.
        return (string)type.GetMethod("ConvertFormula", new[] { typeof(XFormula), typeof(RangeData) })
            .Invoke(converter, BindingFlags.DoNotWrapExceptions, null, new object[] { cell, copiedRange }, null);
    }

    [Fact]
    public void FunctionsAndNestedParenthesesComeAsStartStopPairs()
    {
        // The parentheses closing ABS and SUM are Function Stop, while the one closing the
        // bracketed sum is Subexpression Stop.
        Assert.Equal("[SUM] Function Start | [A1:B2] Operand Range | [,] Argument Nothing | " +
            "[(] Subexpression Start | [ABS] Function Start | [-] OperatorPrefix Math | [1] Operand Number | " +
            "[)] Function Stop | [+] OperatorInfix Math | [2] Operand Number | [)] Subexpression Stop | " +
            "[)] Function Stop",
            Tokens("=SUM(A1:B2,(ABS(-1)+2))"));
    }

    /// <summary>
    /// A minus before an operand is a prefix and one after an operand is an infix. Doubled quotes
    /// in text collapse to one and the outer quotes go. An equals sign after the first operand is a
    /// comparison.
    /// </summary>
    [Theory]
    [InlineData("=-A1 - 2^3%",
        "[-] OperatorPrefix Math | [A1] Operand Range | [-] OperatorInfix Math | [2] Operand Number | " +
        "[^] OperatorInfix Math | [3] Operand Number | [%] OperatorPostfix Math")]
    [InlineData("=\"say \"\"hi\"\"\"&'My Sheet'!B2",
        "[say \"hi\"] Operand Text | [&] OperatorInfix Concatenation | ['My Sheet'!B2] Operand Range")]
    [InlineData("=A1=1<=2<>TRUE",
        "[A1] Operand Range | [=] OperatorInfix Logical | [1] Operand Number | [<=] OperatorInfix Logical | " +
        "[2] Operand Number | [<>] OperatorInfix Logical | [TRUE] Operand Logical")]
    public void OperatorsAndOperandsGetTheirSubtypes(string formula, string tokens)
    {
        Assert.Equal(tokens, Tokens(formula));
    }

    /// <summary>
    /// The range starts at row 1, column 1, so references stay as written and only the rewriting
    /// shows: the colon becomes .., IF becomes IIF, LOG with a base becomes a quotient, ^ becomes
    /// EXP, and 5% becomes its fraction.
    /// </summary>
    [Theory]
    [InlineData("SUM(A1:A3)", "(SUM(A1..A3))")]
    [InlineData("IF(A1>0,\"yes\",\"no\")", "IIF((A1 > 0), \"yes\", \"no\")")]
    [InlineData("LOG(8,2)", "LOG(8)/LOG(2)")]
    [InlineData("2^3", "EXP(2, 3)")]
    [InlineData("2^(1)+3", "EXP(2, (1)) + 3")]
    [InlineData("5%", "0.05")]
    public void ConvertsToCaseView(string formula, string caseView)
    {
        Assert.Equal(caseView, Convert(formula, new RangeData(1, 1, 5, 3)));
    }

    [Fact]
    public void RebasesReferencesOntoACopyStartingAtB2()
    {
        // Rebasing subtracts the start: with the copy at row 2, column 2, B2 becomes A1, C3
        // becomes B2 and D4 becomes C3.
        Assert.Equal("(SUM(A1..B2)) + C3", Convert("SUM(B2:C3)+D4", new RangeData(2, 2, 4, 4)));
        // Absolute parts move with the copy too.
        Assert.Equal("A1 + B2 + A1", Convert("$B2+C$3+$B$2", new RangeData(2, 2, 4, 4)));
        // B2 shares B1's formula, so B1's A1 is its A2, which lies in the copy.
        Assert.Equal("A1", Convert(new XFormula(new XFormula("A1", 1, 2), 2, 2), new RangeData(2, 1, 3, 3)));
    }

    [Theory]
    [InlineData("Sheet2!B2", 2, "FormulaNotSupportedException")]
    [InlineData("A1", 2, "FormulaReferenceOutOfRangeException")]
    [InlineData("D5", 1, "FormulaReferenceOutOfRangeException")]
    public void RefusesSheetReferencesAndReferencesOutsideTheCopy(string formula, int start, string exception)
    {
        // A1 lies before a copy starting at B2, and D5 lies past a copy whose ends are both 4.
        Exception e = Assert.ThrowsAny<Exception>(() => Convert(formula, new RangeData(start, start, 4, 4)));
        Assert.Equal(exception, e.GetType().Name);
    }
}
