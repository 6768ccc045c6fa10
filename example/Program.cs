/*
 * Loads the plug-in and prints each function it handles with its argument count and description.
 * It then evaluates every command-line call, such as gsl_sf_bessel_Jn_array(0, 2, 1), twice: once
 * from operand terms through ExpressionEvaluation and once from parsed doubles through
 * NumericEvaluation.
 */
using System;
using System.Globalization;
using System.IO;
using GNUScientificLibrary;
using SMath.Manager;
using SMath.Math;
using SMath.Math.Numeric;

namespace Example
{
    public class Program
    {
        public static void Main(string[] args)
        {
            Plugin plugin = new Plugin();
            plugin.Initialize();
            foreach (TermInfo term in plugin.GetTermsHandled(new SessionProfile()))
                Console.WriteLine(String.Format("{0}({1}) - {2}", term.Text, term.ArgsCount, term.Description));

            foreach (string call in args)
            {
                // "name(a, b, c)" splits into the name, the arguments and an empty end
                string[] parts = call.Split('(', ',', ')');
                // Subtracting the name and the empty end gives the argument count:
                // "gsl_sf_bessel_J0(1)" splits into three parts, so it has one argument.
                Term root = new Term(parts[0].Trim(), TermType.Function, parts.Length - 2);
                Term[][] terms = new Term[root.ArgsCount][];
                TNumber[] numbers = new TNumber[root.ArgsCount];
                for (int i = 0; i < root.ArgsCount; i++)
                {
                    terms[i] = new Term[] { new Term(parts[i + 1].Trim(), TermType.Operand, 0) };
                    // NumberStyles.Float accepts the space left after each comma, and the
                    // invariant culture keeps '.' as the decimal separator in any locale.
                    numbers[i] = new TDouble(double.Parse(parts[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture));
                }

                Store context = new Store();
                Term[] result = null;
                Console.WriteLine(String.Format("{0} by ExpressionEvaluation: {1}", call,
                    plugin.ExpressionEvaluation(root, terms, ref context, ref result) ? Program.Texts(result) : "not handled"));
                TNumber number = null;
                Console.WriteLine(String.Format("{0} by NumericEvaluation: {1}", call,
                    plugin.NumericEvaluation(root, numbers, ref number) ? Program.Texts(number.obj.ToTerms()) : "not handled"));
            }

            // The log is read before Dispose, which the tests expect to delete it.
            Console.Write(File.ReadAllText(Plugin.LogFile));
            plugin.Dispose();
        }

        static string Texts(Term[] terms)
        {
            return String.Join(" ", Array.ConvertAll(terms, term => term.Text));
        }
    }
}
