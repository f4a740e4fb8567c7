/*
 * Maps the seven operator and bracket characters to Operand values in a static table that Eval and
 * Scanner use to recognise and translate those characters. The enum order carries no precedence;
 * precedence comes only from the call order in ResolveExpression.
 */
using System.Collections.Generic;

namespace MathExprParser
{
    /// <summary>
    /// Zulässige Operanden
    /// </summary>
    public enum Operand
    {
        Addieren,
        Subtrahieren,
        Dividieren,
        Multiplizieren,
        Potenzieren,
        OpenBracket,
        CloseBracket
    }

    /// <summary>
    /// Zuweisung der Methoden zu den Operanden
    /// </summary>
    internal struct Operands
    {
        /// <summary>
        /// Operanden <Operand>
        /// </summary>
        internal static Dictionary<char, Operand> operands = new Dictionary<char, Operand>()
        {
            {'+', Operand.Addieren},
            {'-', Operand.Subtrahieren},
            {'*', Operand.Multiplizieren},
            {'/', Operand.Dividieren},
            {'^', Operand.Potenzieren},
            {'(', Operand.OpenBracket},
            {')', Operand.CloseBracket}
        };
    }
}
