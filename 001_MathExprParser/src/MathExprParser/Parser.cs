/*
 * Evaluates a formula string without variables to a double. Scanner.Scan produces the token list,
 * Parse repeatedly collapses the innermost bracket pair in place, and ResolveExpression reduces
 * the flat list one operator kind at a time, in the same order as Eval. Being static, it keeps no
 * state between calls and caches nothing.
 */
using System;
using System.Collections.Generic;

namespace MathExprParser
{
    public class Parser
    {
        /// <summary>
        /// Parst den String.
        /// </summary>
        /// <param name="input"></param>
        /// <returns>Fertig geparsten String.</returns>
        public static double Parse(string input)
        {
            // Throws ScannerException for input shorter than three characters; numbers arrive as
            // doubles.
            var tokens = Scanner.Scan(input);

            for (int i = 0; i < tokens.Count; i++)
            {
                if (tokens[i] is Operand)
                {
                    Operand temp = (Operand)tokens[i];

                    if (temp == Operand.OpenBracket)
                    {
                        // This inner scan starts at index 0 and moves i to each open bracket
                        // before the first close bracket, so the pair it finds is innermost.
                        // Example: ( 1 + ( 2 * 3 ) ) first becomes ( 1 + 6 ), then 7.
                        for (int e = 0; e < tokens.Count; e++)
                        {
                            if (tokens[e] is Operand)
                            {
                                temp = (Operand)tokens[e];
                                if (temp == Operand.OpenBracket) i = e;

                                if (temp == Operand.CloseBracket)
                                {
                                    try
                                    {
                                        // The tokens between the pair are evaluated from a copy.
                                        // The open bracket's slot takes the value, and
                                        // RemoveRange(i + 1, e - i) drops the inner tokens
                                        // together with the close bracket.
                                        tokens[i] = ResolveExpression(tokens.GetRange(i + 1, e - (i + 1)));
                                        tokens.RemoveRange(i + 1, e - i);
                                    }
                                    catch (IndexOutOfRangeException exc)
                                    {
                                        throw new BracketException("");
                                    }
                                    catch (ArgumentOutOfRangeException exc)
                                    {
                                        // A close bracket found before any open bracket makes the
                                        // range length negative, which surfaces here as a
                                        // BracketException.
                                        throw new BracketException("");
                                    }
                                    finally
                                    {
                                        // Runs on every path; after the break the outer loop's
                                        // increment restarts from index 0.
                                        i = -1;
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return ResolveExpression(tokens);
        }

        /// <summary>
        /// Löst den geparsten String in einen Operanden auf.
        /// </summary>
        /// <param name="tokens"></param>
        /// <returns></returns>
        internal static double ResolveExpression(List<Object> tokens)
        {
            // Precedence comes only from this call order: powers, divisions, multiplications,
            // subtractions and additions, each kind folded completely. Example: 8 - 2 + 1 folds
            // the subtraction first, giving 6 + 1 = 7. On a single-token list the helper finds
            // nothing to fold.
            ResolveExpressionHelper(ref tokens, Operand.Potenzieren);
            ResolveExpressionHelper(ref tokens, Operand.Dividieren);
            ResolveExpressionHelper(ref tokens, Operand.Multiplizieren);
            ResolveExpressionHelper(ref tokens, Operand.Subtrahieren);
            ResolveExpressionHelper(ref tokens, Operand.Addieren);

            // Exactly one value must remain after all folds.
            if (tokens.Count != 1)
            {
                throw new ParserException("Es ist ein Fehler beim Parsen aufgetreten.");
            }

            // The value is read back through its string form.
            return Double.Parse(tokens[0].ToString());
        }

        /// <summary>
        /// Löst den Operand auf.
        /// </summary>
        /// <param name="tokens"></param>
        /// <param name="OpTarget"></param>
        private static void ResolveExpressionHelper(ref List<Object> tokens, Operand OpTarget)
        {
            for (int i = 0; i < tokens.Count; i++)
            {
                if (tokens[i] is Operand)
                {
                    Operand current = (Operand)tokens[i];

                    if (current == OpTarget)
                    {
                        try
                        {
                            // Example: [2, ^, 3, *, 4] folded for Potenzieren gives [8, *, 4]. An
                            // operator at either end lacks a neighbour; the resulting
                            // ArgumentOutOfRangeException becomes a ParserException.
                            tokens[i - 1] = ResolveOperand(tokens[i - 1], current, tokens[i + 1]);
                            tokens.RemoveRange(i, 2);
                        }
                        catch (IndexOutOfRangeException exc)
                        {
                            throw new ParserException("Es ist ein Fehler beim Auflösen aufgetreten.", tokens);
                        }
                        catch (ArgumentOutOfRangeException exc)
                        {
                            throw new ParserException("Es ist ein Fehler beim Auflösen aufgetreten.", tokens);
                        }
                        finally
                        {
                            // Resets the scan after each fold; the increment continues at index 1,
                            // and index 0 was already checked.
                            i = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Löst die Rechenart auf.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="op"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        private static double ResolveOperand(object left, Operand op, object right)
        {
            switch (op)
            {
                case Operand.Addieren:
                    return Double.Parse(left.ToString()) + Double.Parse(right.ToString());
                case Operand.Subtrahieren:
                    return Double.Parse(left.ToString()) - Double.Parse(right.ToString());
                case Operand.Dividieren:
                    // Double division by zero does not throw; it yields positive or negative
                    // infinity or NaN, unlike Eval.
                    return Double.Parse(left.ToString()) / Double.Parse(right.ToString());
                case Operand.Multiplizieren:
                    return Double.Parse(left.ToString()) * Double.Parse(right.ToString());
                case Operand.Potenzieren:
                    // Math.Pow returns NaN for a negative base with a fractional exponent, for
                    // example (-8)^0.5.
                    return Math.Pow(Double.Parse(left.ToString()), Double.Parse(right.ToString()));
                default:
                    throw new ParserException("Der Operand konnte nicht aufgelöst werden.", left, op, right);
            }
        }
    }
}
