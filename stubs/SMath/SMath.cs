// A plain stand-in for the types of SMath Studio, the host program that loads the plug-in.
// It holds only the members that the plug-in, gsl64.dll, the tests and the example call.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SMath.Manager
{
    public class TermInfo
    {
        public TermInfo(string text, int argsCount, string description)
        {
            this.Text = text;
            this.ArgsCount = argsCount;
            this.Description = description;
        }

        public string Text { get; private set; }
        public int ArgsCount { get; private set; }
        public string Description { get; private set; }
    }

    public class AssemblyInfo
    {
        public AssemblyInfo(string title, Version version, Guid guid)
        {
        }
    }

    public class SessionProfile
    {
    }
}

namespace SMath.Math
{
    using SMath.Math.Numeric;

    public interface IPlugin : IDisposable
    {
        SMath.Manager.AssemblyInfo[] Dependences { get; }
        void Initialize();
    }

    public interface IPluginHandleEvaluation : IPlugin
    {
        SMath.Manager.TermInfo[] GetTermsHandled(SMath.Manager.SessionProfile sessionProfile);
    }

    public interface IPluginLowLevelEvaluation : IPlugin
    {
        bool ExpressionEvaluation(Term root, Term[][] args, ref Store context, ref Term[] result);
    }

    public interface IPluginMathNumericEvaluation : IPlugin
    {
        bool NumericEvaluation(Term value, TNumber[] args, ref TNumber result);
    }

    public enum TermType
    {
        Operand,
        Function
    }

    public class Term
    {
        public Term(string text, TermType type, int argsCount)
        {
            this.Text = text;
            this.Type = type;
            this.ArgsCount = argsCount;
        }

        public string Text { get; private set; }
        public TermType Type { get; private set; }
        public int ArgsCount { get; private set; }

        public override bool Equals(object obj)
        {
            Term term = obj as Term;
            return term != null && term.Text == this.Text && term.Type == this.Type && term.ArgsCount == this.ArgsCount;
        }

        public override int GetHashCode()
        {
            return this.Text.GetHashCode() ^ this.ArgsCount;
        }
    }

    public class Store
    {
    }

    public static class Computation
    {
        public static TNumber NumericCalculation(Term[] expression, Store context)
        {
            // Only a single operand parsed as an invariant-culture double is calculated in this
            // stub, and the context is ignored. Any other input throws, unlike SMath Studio, which
            // evaluates whole expressions in the session context.
            if (expression.Length != 1 || expression[0].Type != TermType.Operand)
                throw new ArgumentException("Only a number can be calculated.");
            return new TDouble(double.Parse(expression[0].Text, NumberStyles.Float, CultureInfo.InvariantCulture));
        }
    }
}

namespace SMath.Math.Numeric
{
    public abstract class BaseEntry
    {
        public abstract Term[] ToTerms();
    }

    public class TNumber
    {
        public BaseEntry obj;

        public static implicit operator TNumber(BaseEntry obj)
        {
            return new TNumber { obj = obj };
        }
    }

    public class TDouble : BaseEntry
    {
        public double D;

        public TDouble(double d)
        {
            this.D = d;
        }

        public override Term[] ToTerms()
        {
            return new Term[] { new Term(this.D.ToString("R", CultureInfo.InvariantCulture), TermType.Operand, 0) };
        }
    }

    public class TMatrix : BaseEntry
    {
        public TNumber[,] unit;

        public TMatrix(TNumber[,] unit)
        {
            this.unit = unit;
        }

        public override Term[] ToTerms()
        {
            List<Term> terms = new List<Term>();
            foreach (TNumber number in this.unit)
                terms.AddRange(number.obj.ToTerms());
            terms.Add(new Term(this.unit.GetLength(0).ToString(), TermType.Operand, 0));
            terms.Add(new Term(this.unit.GetLength(1).ToString(), TermType.Operand, 0));
            terms.Add(new Term("mat", TermType.Function, this.unit.Length + 2));
            return terms.ToArray();
        }
    }
}
