using System;
using System.Collections.Generic;
using System.Globalization;

namespace MathExprParser
{
    /// <summary>
    /// Tokenizer for Parser. It yields only double numbers and Operand values; letters and any
    /// other characters are skipped.
    /// </summary>
    internal class Scanner
    {
        /// <summary>
        /// Diese Methode zerkleinert den eingegebenen String in Tokens.
        /// </summary>
        /// <param name="input"></param>
        /// <returns>Liste mit den ausgegebenen Tokens.</returns>
        internal static List<Object> Scan(string input)
        {
            var parsed = new List<Object>();
            // Counts raw length, so a lone number such as 42 is rejected.
            if (input.Length < 3)
            {
                throw new ScannerException("Der eingegebene String ist zu kurz.(mindestens 3 Zeichen)");
            }

            bool negative = false;
            // Merkt sich für jede offene Klammer, ob ein Minus vor ihr steht.
            var negativeBrackets = new Stack<bool>();

            for (int i = 0; i < input.Length; i++)
            {
                // Angegebenes Zeichen ist eine Zahl
                if (Char.IsDigit(input[i]))
                {
                    // A unary minus from an earlier '-' is still pending.
                    if (negative)
                    {
                        parsed.Add(-ScanNumber(input, ref i));
                        negative = false;
                    }
                    else
                    {
                        parsed.Add(ScanNumber(input, ref i));
                    }
                }
                // Angegebenes Zeichen ist ein Operator
                else if (IsOperator(input[i]))
                {
                    // Ein Minus vor einer Klammer gilt für den ganzen Klammerwert: "-(a)" wird zu "(-1*(a))".
                    if (ScanOperator(input[i]) == Operand.OpenBracket)
                    {
                        // One push per open bracket keeps each pop paired with its opening
                        // bracket.
                        negativeBrackets.Push(negative);
                        if (negative) parsed.AddRange(new Object[] { Operand.OpenBracket, -1.0, Operand.Multiplizieren });
                        negative = false;
                    }

                    if (parsed.Count > 0)
                    {
                        if (parsed[parsed.Count - 1] is Operand)
                        {

                            Operand lastOperand = (Operand)parsed[parsed.Count - 1];

                            // A minus at the start or after any operator except ')' is unary.
                            // Other operators directly after an operator are dropped, so 2*+3
                            // scans as 2*3.
                            if (ScanOperator(input[i]) == Operand.Subtrahieren && lastOperand != Operand.CloseBracket)
                            {
                                negative = true;
                            }
                            else if (ScanOperator(input[i]) == Operand.OpenBracket || lastOperand == Operand.CloseBracket)
                            {
                                parsed.Add(ScanOperator(input[i]));
                            }
                        }
                        else
                        {
                            // A number precedes it, so the operator is binary.
                            parsed.Add(ScanOperator(input[i]));
                        }
                    }
                    else
                    {
                        if (ScanOperator(input[i]) == Operand.Subtrahieren)
                        {
                            negative = true;
                        }
                        // Wenn die erste Klammer um den Scope die Form "((x))" haben sollte, dann
                        // wird mit der ersten offenden Klammer die Logik des Parsers funktionieren.
                        else if (ScanOperator(input[i]) == Operand.OpenBracket)
                        {
                            parsed.Add(Operand.OpenBracket);
                        }
                    }

                    // Closes the extra bracket of a negated group; the Count guard ignores a
                    // surplus ')'.
                    if (ScanOperator(input[i]) == Operand.CloseBracket && negativeBrackets.Count > 0 && negativeBrackets.Pop())
                        parsed.Add(Operand.CloseBracket);
                }
            }

            return parsed;
        }

        /// <summary>
        /// Diese Method parst einzelne Zahlen.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="index"></param>
        /// <returns>Konvertierter double Wert</returns>
        private static double ScanNumber(string input, ref int index)
        {
            string output = "";

            for (int i = index; i < input.Length; i++)
            {
                // A comma is read as the decimal point, so 3,5 equals 3.5.
                if (Char.IsDigit(input[i]) || input[i].Equals('.') || input[i].Equals(','))
                {
                    if (input[i].Equals(','))
                    {
                        output += '.';
                    }
                    else
                    {
                        output += input[i];
                        // index stays on the last digit or '.' consumed, so the caller's i++
                        // continues after the number.
                        index = i;
                    }
                }
                else
                {
                    break;
                }
            }

            // Invariant culture fixes '.' as the separator; a second point throws FormatException.
            return Double.Parse(output, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Prüft ob eingebenes Zeichen ein Operator ist
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        private static bool IsOperator(char c)
        {
            return Operands.operands.ContainsKey(c);
        }

        /// <summary>
        /// Gibt den Operator aus.
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        private static Operand ScanOperator(char c)
        {
            if (Operands.operands.ContainsKey(c))
            {
                return Operands.operands[c];
            }
            else
                throw new FormatException("Dieser Operand ist nicht bekannt.");
        }
    }
}
