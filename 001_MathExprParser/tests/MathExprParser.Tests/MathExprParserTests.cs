/*
 * Exercises the formula evaluator through two entry points: Eval objects, which hold a formula
 * plus single-letter variables and return decimal results, and the static Parser.Parse, whose
 * results are compared as doubles. The Eval tests follow Scan and then Resolve, checking the token
 * list, the stored Result and fresh results after a variable or the formula changes. The remaining
 * tests cover minus as subtraction or negation, both decimal separators, and the exceptions
 * expected for too-short input, unmatched brackets and division by zero.
 */
using System;
using MathExprParser;
using Xunit;

namespace MathExprParser.Tests
{
    public class EvalTests
    {
        private static Eval WithX(string formula, decimal x)
        {
            return new Eval(formula, new[] { new Variable('x', x) });
        }

        [Fact]
        public void ScanAddsMultiplicationBeforeVariable()
        {
            var eval = WithX("1x+1", 1);

            eval.Scan();

            Assert.True(eval.IsScanned);
            // "1x+1" becomes 1, *, x, +, 1: the implicit multiplication adds one token, giving
            // five.
            Assert.Equal(5, eval.Tokens.Count);
            Assert.Equal(Operand.Multiplizieren, eval.Tokens[1]);
        }

        [Fact]
        public void ResolveComputesFormulaAndStoresResult()
        {
            var eval = WithX("x^3+3x*5-10x-(x/(2*x/5))", 1);
            Assert.Null(eval.Result);

            // With x = 1: 1 + 15 - 10 - (1 / (2/5)) = 6 - 2.5 = 3.5.
            Assert.Equal(3.5m, eval.Resolve());
            Assert.True(eval.IsResolved);
            Assert.Equal(3.5m, eval.Result);
            Assert.Equal(6.283185307179586m, WithX("pi*2", 0).Resolve());
            Assert.Equal(-0.00001m, WithX("x*-0.00001", 1).Resolve());
        }

        [Fact]
        public void ChangedVariableOrFormulaGivesNewValue()
        {
            var eval = WithX("2x+1", 3);
            Assert.Equal(7m, eval.Resolve());

            // Index 0 addresses the first variable, so x becomes 10 and 2*10+1 = 21.
            eval.ChangeVariableValue(0, 10);
            Assert.Equal(21m, eval.Resolve());

            // Only the formula changes here, so x is still 10 and x*x gives 100.
            eval.Formula = "x*x";
            Assert.Equal(100m, eval.Resolve());

            var empty = new Eval();
            empty.Formula = "1 + 2";
            Assert.Equal(3m, empty.Resolve());
        }

        [Fact]
        public void ConstructorFromTokensResolvesScannedFormula()
        {
            var scanned = WithX("2x+1", 3);
            scanned.Scan();

            // A second Eval built from the scanned tokens and the same variables gives the same
            // result as the first.
            Assert.Equal(7m, new Eval(scanned.Tokens, scanned.Variables).Resolve());
        }
    }

    public class ParserTests
    {
        [Theory]
        [InlineData("(2+3)*(4-1)", 15)]
        [InlineData("2*-3", -6)]
        [InlineData("1,5+2.25", 3.75)]
        public void ParseComputesFormula(string formula, double expected)
        {
            Assert.Equal(expected, Parser.Parse(formula));
        }
    }

    public class MinusTests
    {
        [Fact]
        public void MinusAfterClosingBracketSubtracts()
        {
            Assert.Equal(0, Parser.Parse("(1+2)-3"));
            Assert.Equal(4, Parser.Parse("(8)-(2)*2"));
            Assert.Equal(3, Parser.Parse("-2+5"));
            // The first minus subtracts and the second negates, so 3 - (-2) = 5.
            Assert.Equal(5, Parser.Parse("(3)--2"));
            Assert.Equal(4m, new Eval("(x+1)-2", new[] { new Variable('x', 5) }).Resolve());
            Assert.Equal(12m, new Eval("((x)-1)*3", new[] { new Variable('x', 5) }).Resolve());
        }

        [Fact]
        public void MinusBeforeBracketVariableOrConstantNegatesWholeTerm()
        {
            Assert.Equal(-5, Parser.Parse("-(2+3)"));
            Assert.Equal(-4, Parser.Parse("8/-(1+1)"));
            var x = new[] { new Variable('x', 2) };
            Assert.Equal(-6m, new Eval("-(x+1)*2", x).Resolve());
            // The negation binds to x before the power: 2^-2 = 0.25.
            Assert.Equal(0.25m, new Eval("2^-x", x).Resolve());
            Assert.Equal(0m, new Eval("-pi+pi", x).Resolve());
        }
    }

    public class ErrorTests
    {
        private static readonly Variable[] X = { new Variable('x', 1) };

        [Fact]
        public void TooShortFormulaThrowsScannerException()
        {
            Assert.Throws<ScannerException>(() => Parser.Parse("12"));
            Assert.Throws<ScannerException>(() => new Eval("x1", X).Resolve());
        }

        [Fact]
        public void UnmatchedBracketsThrow()
        {
            Assert.Throws<BracketException>(() => Parser.Parse("1)+(2"));
            Assert.Throws<BracketException>(() => new Eval("1)+(2", X).Resolve());
            // An extra closing bracket at the end is expected to raise ParserException, while the
            // misordered pair above raises BracketException.
            Assert.Throws<ParserException>(() => Parser.Parse("1+2)"));
            Assert.Throws<ParserException>(() => new Eval("1+2)", X).Resolve());
        }

        [Fact]
        public void DivisionByZeroThrowsInEvalOnly()
        {
            Assert.Throws<DivideByZeroException>(() => new Eval("x/0", X).Resolve());

            var eval = new Eval("1/x+1", new[] { new Variable('x', 0) });
            Assert.Throws<DivideByZeroException>(() => eval.Resolve());
            // The same Eval still works after a failed Resolve, and with x = 2 it gives 1/2 + 1 =
            // 1.5.
            eval.ChangeVariableValue(0, 2);
            Assert.Equal(1.5m, eval.Resolve());
            Assert.Equal(double.PositiveInfinity, Parser.Parse("1/0"));
        }
    }
}
