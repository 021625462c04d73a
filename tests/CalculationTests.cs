/*
 * Checks CalculationManager.Calculation, which turns a formula string into a result string, and a
 * whole-number format helper.
 */
using System;
using Xunit;

public class CalculationTests
{
    /// <summary>
    /// The cases cover precedence, brackets, unary minus and left-to-right subtraction: 7-2-1 gives
    /// 4.
    /// </summary>
    [Theory]
    [InlineData("2+3*4", "14")]
    [InlineData("(2+3)*4", "20")]
    [InlineData("-3+1", "-2")]
    [InlineData("-(1+2)*-2", "6")]
    [InlineData("20/2", "10")]
    [InlineData("7-2-1", "4")]
    public void EvaluatesWithPrecedenceAndWholeResults(string formula, string expected)
    {
        Assert.Equal(expected, CalculationManager.Calculation(formula));
    }

    [Fact]
    public void WholeNumbersKeepTheirZerosWithNoDecimals()
    {
        Assert.Equal("100", 100d.ToStringWithDigit(0));
    }

    /// <summary>
    /// Each unreadable formula must throw ArgumentException.
    /// </summary>
    [Theory]
    [InlineData("2+")]
    [InlineData("(1+2")]
    [InlineData("{THIS_COST}")]
    public void FormulaItCannotReadThrows(string formula)
    {
        Assert.Throws<ArgumentException>(() => CalculationManager.Calculation(formula));
    }
}
