// A plain stand-in for the types of SMath Studio, the host program that loads the plug-in.
// It holds only the members that the plug-in, gsl64.dll, the tests and the example call.
using System;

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
}

namespace SMath.Math.Numeric
{
    public abstract class BaseEntry
    {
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
    }

    public class TMatrix : BaseEntry
    {
        public TNumber[,] unit;

        public TMatrix(TNumber[,] unit)
        {
            this.unit = unit;
        }
    }
}
