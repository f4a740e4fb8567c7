/*
 * Demonstrates the MathExprParser Eval type: it builds an evaluator for a formula in x, prints its
 * state before and after Scan and Resolve, then times 100000 rounds of resolving, changing x and
 * scanning.
 */
using System;
using System.Diagnostics;
using MathExprParser;

namespace Test {
	class Program
	{
		static void Main(string[] args)
		{
			// Simplest application

			var eval = new Eval("1x+1", new[] {new Variable('x', 1)});

			Console.WriteLine("Formel: " + eval.Formula);
			Console.WriteLine("IsScanned: " + eval.IsScanned);
			eval.Scan();
			Console.WriteLine("Scan...");
			Console.WriteLine("IsScanned: " + eval.IsScanned);
			Console.WriteLine("Tokens: " + eval.Tokens.Count);
			Console.WriteLine("Variables[0].Value: " + eval.Variables[0].Value);
			Console.WriteLine("Scan again...");
			Console.WriteLine("IsResolved: " + eval.IsResolved);
			// Result is nullable, so its absence is printed as null.
			Console.WriteLine("Result: " + (eval.Result.HasValue ? eval.Result.ToString() : "null"));

			eval.Resolve();

			Console.WriteLine("Resolving...");
			Console.WriteLine("IsResolved: " + eval.IsResolved);
			Console.WriteLine("Result: " + eval.Result);
			

			// Simple performance test
			
			Stopwatch sw = new Stopwatch();
			Console.WriteLine();
			Console.WriteLine("Enter drücken um Speedtest zu starten");
			Console.ReadKey(true);

			sw.Start();
			
			var eval2 = new Eval("x^3+3x*5-10x-(x/(2*x/5))", new[] { new Variable('x', 1) });

			for (int i = 0; i < 100000; i++)
			{
				eval2.Resolve();
				// Index 0 is the only variable, x. Setting it to i + 1 means the first Resolve
				// uses 1 and later rounds use 2, 3, and so on.
				eval2.ChangeVariableValue(0, i + 1);
				eval2.Scan();
			}

			sw.Stop();

			// Dividing the ticks by Stopwatch.Frequency (ticks per second) and multiplying by 1000
			// gives milliseconds as a decimal.
			Console.WriteLine("{0}ms", sw.ElapsedTicks * 1000m / Stopwatch.Frequency);
			Console.ReadKey(true);
		}
	}
}
