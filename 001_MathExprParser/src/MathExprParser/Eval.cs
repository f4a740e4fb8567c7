/*
 * Evaluates an arithmetic formula string, which may contain single-character variables, to a
 * decimal. Scan turns the text into a token list of numbers, Operand values and Variable objects.
 * Resolve then repeatedly collapses the innermost bracket pair and hands the flat list to
 * ResolveExpression, which swaps variables for their current values and reduces one operator kind
 * at a time. Setting Formula clears the scanned and resolved state, and Result stays cached until
 * the formula or a variable value changes. Resolve edits the live token list and restores a saved
 * copy afterwards, so the Variable tokens remain for later evaluations.
 */
using System;
using System.Collections.Generic;

namespace MathExprParser
{
    public class Eval
    {
        /// <summary>
        /// Copy of the token list taken at the start of Resolve; LoadTokens puts it back so that
        /// reductions done in place do not destroy the scanned tokens.
        /// </summary>
        private List<Object> savedTokens;

        public Eval()
        {

        }

        /// <summary>
        /// Only stores the inputs; scanning happens lazily on the first Resolve.
        /// </summary>
        public Eval(string Formula, Variable[] Variables)
        {
            this.Formula = Formula;
            this.Variables = Variables;
        }

        /// <summary>
        /// Accepts tokens that are already scanned, so Scan is skipped. Formula is assigned before
        /// Tokens because the Formula setter clears IsScanned and the Tokens setter sets it again.
        /// </summary>
        public Eval(List<Object> Tokens, Variable[] Variables, bool CreateFormula = false, bool ResolveTokens = false)
        {
            if (CreateFormula)
            {
                Formula = "";
            }
            this.Variables = Variables;
            this.Tokens = Tokens;
            this.IsScanned = true;
        }

        private string _formula = "";
        /// <summary>
        /// Changing the text invalidates both the tokens and any cached result, so the next Resolve
        /// rescans.
        /// </summary>
        public string Formula
        {
            get { return _formula; }
            set
            {
                _formula = value;
                IsScanned = false;
                IsResolved = false;
                _result = null;
            }
        }

        public Variable[] Variables { get; private set; } = new Variable[0];

        public bool IsScanned { get; private set; } = false;

        private List<Object> _tokens = new List<object>();
        /// <summary>
        /// Holds decimal or double numbers, Operand values and Variable objects in formula order.
        /// </summary>
        public List<Object> Tokens
        {
            get
            {
                return _tokens;
            }
            private set
            {
                _tokens = value;
                _result = null;
                IsResolved = false;
                IsScanned = true;
            }
        }

        public bool IsResolved { get; private set; } = false;

        decimal? _result = null;
        /// <summary>
        /// Null until the first successful Resolve; the private setter also marks the instance as
        /// resolved.
        /// </summary>
        public decimal? Result
        {
            get
            {
                return _result;
            }
            private set
            {
                _result = value;
                IsResolved = true;
            }
        }

        /// <summary>
        /// Speichert den aktuellen Stand der Tokens
        /// </summary>
        internal void SaveTokens()
        {
            // A new list is built so that later in-place edits of Tokens do not reach the saved
            // copy; the elements themselves are shared.
            savedTokens = new List<object>(Tokens);
        }

        /// <summary>
        /// Läd den letzen, gespeicherte Stand der Tokens.
        /// </summary>
        internal void LoadTokens()
        {
            // Writes the backing field directly and bypasses the Tokens setter, so the IsResolved
            // flag and the Result set by Resolve stay intact.
            _tokens = savedTokens;
        }

        /// <summary>
        /// Verändert den Wert(!) der angegebenen Variable.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        public void ChangeVariableValue(int index, decimal value)
        {
            // Only clears IsResolved; the old Result stays until the next Resolve. Tokens keep
            // Variable objects that ResolveVariables looks up by Sign at evaluation time, so the
            // new value takes effect without a rescan. An index outside Variables throws
            // IndexOutOfRangeException.
            Variables[index].Value = value;
            IsResolved = false;
        }

        /// <summary>
        /// Löst den eingegebenen String mit Klammersetzungen auf, berechnet das Ergebnis und speichert dies in Result und gibt es zurück.
        /// </summary>
        /// <returns>Ergebnis der Formel <decimal></returns>
        public decimal Resolve()
        {
            // A cached result is returned without touching the tokens.
            if (IsResolved)
            {
                return (decimal)Result;
            }

            if (!IsScanned)
                Scan();

            // The bracket loop below edits Tokens in place; saving first lets the finally block
            // restore the full list.
            SaveTokens();
            try
            {
                // The outer loop only detects that some open bracket remains. The inner loop then
                // searches from the start for the first close bracket, with i tracking the last
                // open bracket before it, which yields an innermost pair.
                for (int i = 0; i < Tokens.Count; i++)
                {
                    if (Tokens[i] is Operand)
                    {
                        Operand temp = (Operand)Tokens[i];

                        if (temp == Operand.OpenBracket)
                        {
                            for (int e = 0; e < Tokens.Count; e++)
                            {
                                if (Tokens[e] is Operand)
                                {
                                    temp = (Operand)Tokens[e];
                                    // i is overwritten by each open bracket, so when the first
                                    // close bracket is reached, i points at its partner.
                                    if (temp == Operand.OpenBracket) i = e;

                                    if (temp == Operand.CloseBracket)
                                    {
                                        try
                                        {
                                            // Example: for ( 2 + ( 3 * 4 ) ) with i=3 and e=7,
                                            // GetRange(4,3) gives 3 * 4 and Tokens[3] becomes 12.
                                            // RemoveRange(4,4) drops the inner tokens and the
                                            // close bracket, leaving ( 2 + 12 ), which the next
                                            // pass turns into 14. GetRange returns a copy, so
                                            // resolving variables inside it leaves Tokens alone.
                                            Tokens[i] = ResolveExpression(Tokens.GetRange(i + 1, e - (i + 1)));
                                            Tokens.RemoveRange(i + 1, e - i);
                                        }
                                        catch (IndexOutOfRangeException exc)
                                        {
                                            throw new BracketException("");
                                        }
                                        catch (ArgumentOutOfRangeException exc)
                                        {
                                            // A close bracket met before any open bracket in the
                                            // inner scan leaves i at a later index, so the range
                                            // length is negative; the resulting
                                            // ArgumentOutOfRangeException is reported as a
                                            // BracketException.
                                            throw new BracketException("");
                                        }
                                        finally
                                        {
                                            // Runs on every path, so after the break the outer
                                            // loop's increment restarts the search at index 0 of
                                            // the shortened list.
                                            i = -1;
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                // Also runs when no bracket was found; the Result setter caches the value and
                // marks the instance as resolved.
                Result = ResolveExpression(Tokens);
            }
            finally
            {
                // Auch bei einem Fehler wird der gespeicherte Stand wiederhergestellt.
                LoadTokens();
            }
            return (decimal)Result;
        }

        /// <summary>
        /// Löst den eingegebenen String auf.
        /// </summary>
        /// <param name="tokens"></param>
        internal decimal ResolveExpression(List<Object> tokens)
        {
            // Variables are replaced first, so every later step sees plain numbers. The call order
            // sets precedence: all powers, then all divisions, multiplications, subtractions and
            // additions, each kind reduced completely before the next. Example: 10 - 2 + 3 reduces
            // the subtraction first to 8 + 3, giving 11.
            ResolveVariables(ref tokens);
            ResolveExpressionHelper(ref tokens, Operand.Potenzieren);
            // With two or fewer tokens no binary operation can remain, so the helper is skipped.
            if (tokens.Count > 2) ResolveExpressionHelper(ref tokens, Operand.Dividieren);
            if (tokens.Count > 2) ResolveExpressionHelper(ref tokens, Operand.Multiplizieren);
            if (tokens.Count > 2) ResolveExpressionHelper(ref tokens, Operand.Subtrahieren);
            if (tokens.Count > 2) ResolveExpressionHelper(ref tokens, Operand.Addieren);

            // A complete reduction leaves exactly one number; leftover operators or adjacent
            // numbers leave more.
            if (tokens.Count != 1)
            {
                throw new ParserException("Es ist ein Fehler beim Parsen aufgetreten.");
            }

            try
            {
                // The value is read back through its string form because tokens may be decimal or
                // double.
                return Decimal.Parse(tokens[0].ToString());
            }
            catch (Exception exc)
            {
                throw new ParserException("Es ist ein unerwarteter Fehler aufgetreten.");
            }
        }

        /// <summary>
        /// Parst Variablentokens in ihren Wert um.
        /// </summary>
        /// <param name="tokens"></param>
        private void ResolveVariables(ref List<object> tokens)
        {
            // Replaces each Variable token with the current Value of the entry in Variables that
            // has the same Sign, editing the passed list in place.
            for (int i = 0; i < tokens.Count; i++)
            {
                if (tokens[i] is Variable)
                {
                    tokens[i] = ScanVariable((tokens[i] as Variable).Sign).Value;
                }
            }
        }

        /// <summary>
        /// Löst den angegebenen Operanden auf. (Auf-Lösen, nicht aus-lösen, 2 verschiedene Dinge.)
        /// </summary>
        /// <param name="tokens"></param>
        /// <param name="OpTarget"></param>
        private void ResolveExpressionHelper(ref List<Object> tokens, Operand OpTarget)
        {
            // Folds each occurrence of OpTarget and its two neighbours into one value. Example:
            // [2, ^, 3, *, 4] with Potenzieren puts 8 at index 0 and removes two tokens, giving
            // [8, *, 4].
            for (int i = 0; i < tokens.Count; i++)
            {
                if (tokens[i] is Operand)
                {
                    Operand current = (Operand)tokens[i];

                    if (current == OpTarget)
                    {
                        try
                        {
                            // An operator at the start or end of the list lacks a neighbour on one
                            // side; the resulting ArgumentOutOfRangeException becomes a
                            // ParserException.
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
                            // After each fold i is reset and the increment resumes at index 1, so
                            // the shortened list is rescanned; index 0 was already checked on the
                            // first pass.
                            i = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Löst den angegebenen Operanden auf. Diese Funktion ist zum lösen bei den einzelnen Berechnungen da.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="op"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        private decimal ResolveOperand(object left, Operand op, object right)
        {
            switch (op)
            {
                case Operand.Addieren:
                    return Decimal.Parse(left.ToString()) + Decimal.Parse(right.ToString());
                case Operand.Subtrahieren:
                    return Decimal.Parse(left.ToString()) - Decimal.Parse(right.ToString());
                case Operand.Dividieren:
                    // A zero divisor throws DivideByZeroException with its own message before any
                    // division is attempted.
                    if (Decimal.Parse(right.ToString()) != 0)
                    {
                        return Decimal.Parse(left.ToString()) / Decimal.Parse(right.ToString());
                    }
                    else
                    {
                        throw new DivideByZeroException("Sie können durch Null nicht teilen.");
                    }
                case Operand.Multiplizieren:
                    return Decimal.Parse(left.ToString()) * Decimal.Parse(right.ToString());
                case Operand.Potenzieren:
                    // Powers are computed in double and converted back. A NaN result or one
                    // outside decimal's range makes the explicit conversion throw
                    // OverflowException; for example, (-8)^0.5 gives NaN.
                    return (Decimal)Math.Pow(Double.Parse(left.ToString()), Double.Parse(right.ToString()));
                default:
                    // Reached only by OpenBracket and CloseBracket.
                    throw new ParserException("Der Operand konnte nicht aufgelöst werden.", left, op, right);
            }
        }

        /// <summary>
        /// Zerkleinert den Formel-Text in einzelne Tokens.
        /// </summary>
        public void Scan()
        {
            // negative records a pending unary minus that the next number, constant, variable or
            // open bracket absorbs.
            bool negative = false;
            // Merkt sich für jede offene Klammer, ob ein Minus vor ihr steht.
            var negativeBrackets = new Stack<bool>();

            // Repeated calls do nothing until Formula changes.
            if (IsScanned)
                return;
            
            // Starts from an empty list so that a rescan after a formula change does not append to
            // the old tokens.
            Tokens.Clear();

            // Counts raw characters, spaces included, so "1+2" passes and "42" throws
            // ScannerException.
            if (Formula.Length < 3)
                throw new ScannerException("Der eingegebene String ist zu kurz.(mindestens 3 Zeichen)");
            
            // Characters that are not digits, operators, variable signs or letters, such as
            // spaces, match no branch and are skipped.
            for (int i = 0; i < Formula.Length; i++)
            {
                // Angegebenes Zeichen ist eine Zahl
                if (Char.IsDigit(Formula[i]))
                {
                    if (negative)
                    {
                        // ScanNumber moves i to the number's last character, so the loop continues
                        // after it; a pending minus turns 3 into -3.
                        Tokens.Add(-ScanNumber(ref i));
                        negative = false;
                    }
                    else
                        Tokens.Add(ScanNumber(ref i));
                }
                // Angegebenes Zeichen ist ein Operator
                else if (IsOperator(Formula[i]))
                {
                    // Ein Minus vor einer Klammer gilt für den ganzen Klammerwert: "-(a)" wird zu "(-1*(a))".
                    if (ScanOperator(Formula[i]) == Operand.OpenBracket)
                    {
                        // Each open bracket pushes whether it received a minus wrapper, and the
                        // matching close bracket pops that flag. Example: "-(2+3)" scans to ( -1 *
                        // ( 2 + 3 ) ), which evaluates to -5.
                        negativeBrackets.Push(negative);
                        if (negative) Tokens.AddRange(new Object[] { Operand.OpenBracket, -1m, Operand.Multiplizieren });
                        negative = false;
                    }

                    if (Tokens.Count > 0)
                    {
                        if (Tokens[Tokens.Count-1] is Operand)
                        {
                            Operand lastOperand = (Operand)Tokens[Tokens.Count - 1];
                            
                            // A minus after an operator other than a close bracket is unary, so it
                            // only sets negative. Example: "2*-3" scans to 2 * -3.
                            if (ScanOperator(Formula[i]) == Operand.Subtrahieren && lastOperand != Operand.CloseBracket)
                            {
                                negative = true;
                            }
                            else if (ScanOperator(Formula[i]) == Operand.OpenBracket || lastOperand == Operand.CloseBracket)
                            {
                                // After an operator other than a close bracket, only an open
                                // bracket is added and other operators are dropped; after a close
                                // bracket every operator is added, a minus as subtraction.
                                Tokens.Add(ScanOperator(Formula[i]));
                            }
                        }
                        else
                        {
                            // After a number, constant or variable, each operator is treated as
                            // binary and added.
                            Tokens.Add(ScanOperator(Formula[i]));
                        }
                    }
                    else
                    {
                        // At the very start only a leading minus or an open bracket has an effect;
                        // other operators are ignored.
                        if (ScanOperator(Formula[i]) == Operand.Subtrahieren)
                        {
                            negative = true;
                        }
                        // Falls die erste Klammer um den Scope die Form "((x))" haben sollte, dann
                        // wird mit der ersten offenden Klammer die Logik des Parsers funktionieren.
                        else if (ScanOperator(Formula[i]) == Operand.OpenBracket)
                        {
                            Tokens.Add(Operand.OpenBracket);
                        }
                    }

                    // The Count check keeps a surplus close bracket from popping an empty stack; a
                    // popped true adds the extra close bracket for the minus wrapper.
                    if (ScanOperator(Formula[i]) == Operand.CloseBracket && negativeBrackets.Count > 0 && negativeBrackets.Pop())
                        Tokens.Add(Operand.CloseBracket);
                }
                else if (IsVariable(Formula[i]))
                {
                    // A variable directly after a number, constant, variable or close bracket gets
                    // an implied multiplication. Example: with x = 3, "2x+1" scans to 2 * x + 1
                    // and resolves to 7.
                    if(Tokens.Count > 0)
                    {
                        if (Tokens[Tokens.Count - 1] is Operand)
                        {
                            Operand lastOperand = (Operand)Tokens[Tokens.Count - 1];
                            if(lastOperand == Operand.CloseBracket) Tokens.Add(Operand.Multiplizieren);
                        }
                        else
                        {
                            Tokens.Add(Operand.Multiplizieren);
                        }
                    }
                    // Ein Minus vor einer Variable: "-x" wird zu "(-1*x)".
                    if (negative) Tokens.AddRange(new Object[] { Operand.OpenBracket, -1m, Operand.Multiplizieren });
                    // The Variable object itself is stored, not its value, so a changed value is
                    // used on the next Resolve without rescanning.
                    Tokens.Add(ScanVariable(Formula[i]));
                    if (negative) Tokens.Add(Operand.CloseBracket);
                    negative = false;
                }
                // Angebenes Zeichen ist ein Buchstabe
                else if (Char.IsLetter(Formula[i]))
                {
                    // sucht nach "pi"
                    if ((Formula[i].Equals('p') || Formula[i].Equals('P')) && i + 1 < Formula.Length && (Formula[i + 1].Equals('i') || Formula[i + 1].Equals('I')))
                    {
                        // Looks one character ahead for the i of pi, in either case; the constant
                        // is added as a double.
                        Tokens.Add(negative ? -Math.PI : Math.PI);
                        negative = false;
                    }
                    // sucht nach "E"
                    if (Formula[i].Equals('E'))
                    {
                        // Only an upper-case E adds Euler's number; any other letter adds nothing.
                        Tokens.Add(negative ? -Math.E : Math.E);
                        negative = false;
                    }
                }
            }
            // Set only after the whole formula has been processed, so an exception leaves
            // IsScanned false.
            IsScanned = true;
        }

        /// <summary>
        /// Prüft ob angegebenes Zeichen ein Variablenzeichen ist.
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        private bool IsVariable(char c)
        {
            // Linear search by Sign; with duplicate signs, the first entry wins here and in
            // ScanVariable.
            for (int i = 0; i < Variables.Length; i++)
            {
                if (c.Equals(Variables[i].Sign))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Gibt die Variable zurück die dem Zeichen zugeordnet ist.
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        private Variable ScanVariable(char c)
        {
            for (int i = 0;i < Variables.Length;i++)
            {
                if (c.Equals(Variables[i].Sign))
                    return Variables[i];
            }

            // Also reached from ResolveVariables when a token's Sign has no entry in Variables,
            // for example with tokens passed to the token-list constructor.
            throw new ScannerException("Die Variable konnte nicht gefunden werden");
        }

        /// <summary>
        /// Gibt die Zahl <decimal> aus
        /// </summary>
        private decimal ScanNumber(ref int index)
        {
            // Collects a run of digits, points and commas, with commas written as points, so "3,5"
            // and "3.5" both read as 3.5 under the invariant culture. index is left on the last
            // consumed character for the caller's increment. A run such as "1.2.3" makes
            // Decimal.Parse throw FormatException.
            string output = "";

            for (int i = index; i < Formula.Length; i++)
            {
                if (Char.IsDigit(Formula[i]) || Formula[i].Equals('.') || Formula[i].Equals(','))
                {
                    if (Formula[i].Equals(','))
                    {
                        output += '.';
                    }
                    else
                    {
                        output += Formula[i];
                        index = i;
                    }
                }
                else
                {
                    break;
                }
            }

            return Decimal.Parse(output, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Überprüft, ob es sich um einen Operand handelt.
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        private bool IsOperator(char c)
        {
            // Lookup in the shared Operands table.
            return Operands.operands.ContainsKey(c);
        }

        /// <summary>
        /// Gibt den zugrunde liegenden Operand zurück
        /// </summary>
        private Operand ScanOperator(char c)
        {
            if (Operands.operands.ContainsKey(c))
            {
                return Operands.operands[c];
            }
            else throw new FormatException("Dieser Operand ist nicht bekannt.");
        }
    }
}
