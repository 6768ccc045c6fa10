/*
 * Checks the plug-in end to end against the native GSL library. xUnit builds a fresh instance per
 * test, so each test gets its own initialized Plugin, which is disposed afterwards. Two helpers
 * feed the numeric path with doubles and the expression path with operand terms. The tests compare
 * Bessel values at x = 1 to 14 decimal places and read the shared log file to see which failures
 * were logged.
 */
using System;
using System.Globalization;
using System.IO;
using GNUScientificLibrary;
using SMath.Manager;
using SMath.Math;
using SMath.Math.Numeric;
using Xunit;

public class PluginTests : IDisposable
{
    private Plugin plugin = new Plugin();

    public PluginTests()
    {
        this.plugin.Initialize();
    }

    public void Dispose()
    {
        this.plugin.Dispose();
    }

    /// <summary>
    /// Always calls gsl_sf_bessel_Jn_array; each string becomes a one-operand term, so "x" reaches
    /// a number parse that fails.
    /// </summary>
    private bool Expression(ref Term[] result, params string[] args)
    {
        Store context = new Store();
        return this.plugin.ExpressionEvaluation(new Term("gsl_sf_bessel_Jn_array", TermType.Function, args.Length),
            Array.ConvertAll(args, x => new[] { new Term(x, TermType.Operand, 0) }), ref context, ref result);
    }

    private bool Numeric(string name, ref TNumber result, params double[] args)
    {
        // The cast goes through TNumber's implicit conversion from BaseEntry.
        return this.plugin.NumericEvaluation(new Term(name, TermType.Function, args.Length),
            Array.ConvertAll(args, x => (TNumber)new TDouble(x)), ref result);
    }

    [Fact]
    public void InitializeLoadsGslAndListsTheFunctions()
    {
        TermInfo[] terms = this.plugin.GetTermsHandled(new SessionProfile());
        Assert.Equal(new[] { "gsl_sf_bessel_J0(1)", "gsl_sf_bessel_Jn_array(3)" },
            Array.ConvertAll(terms, t => t.Text + "(" + t.ArgsCount + ")"));
        Assert.Contains("2 functions loaded", File.ReadAllText(Plugin.LogFile));

        // Renaming the library makes the second Plugin's load fail; finally restores it so that
        // later tests still find it.
        File.Move(Plugin.GnuScientificLibrary, Plugin.GnuScientificLibrary + ".off");
        try
        {
            Plugin missing = new Plugin();
            missing.Initialize();
            Assert.Empty(missing.GetTermsHandled(new SessionProfile()));
            Assert.Contains("[ERROR] [Plugin.Initialize()]", File.ReadAllText(Plugin.LogFile));
            // The log still holds "2 functions loaded" from the first plugin, so this check only
            // asks that the failed load reports no count.
            Assert.DoesNotContain("0 functions loaded", File.ReadAllText(Plugin.LogFile));
        }
        finally
        {
            File.Move(Plugin.GnuScientificLibrary + ".off", Plugin.GnuScientificLibrary);
        }
    }

    [Fact]
    public void BesselJ0GivesOneNumber()
    {
        TNumber result = null;
        Assert.True(this.Numeric("gsl_sf_bessel_J0", ref result, 1));
        Assert.Equal(0.7651976865579666, ((TDouble)result.obj).D, 14);
    }

    [Fact]
    public void BesselJnArrayGivesAColumnVector()
    {
        TNumber result = null;
        Assert.True(this.Numeric("gsl_sf_bessel_Jn_array", ref result, 0, 2, 1));
        TNumber[,] unit = ((TMatrix)result.obj).unit;
        Assert.Equal(new[] { 3, 1 }, new[] { unit.GetLength(0), unit.GetLength(1) });
        Assert.Equal(0.7651976865579666, ((TDouble)unit[0, 0].obj).D, 14);
        Assert.Equal(0.4400505857449335, ((TDouble)unit[1, 0].obj).D, 14);
        Assert.Equal(0.1149034849319005, ((TDouble)unit[2, 0].obj).D, 14);
    }

    [Fact]
    public void ExpressionEvaluationAnswersWithTerms()
    {
        Term[] result = null;
        Assert.True(this.Expression(ref result, "0", "1", "1"));
        Assert.Equal(0.7651976865579666, double.Parse(result[0].Text, CultureInfo.InvariantCulture), 14);
        Assert.Equal(0.4400505857449335, double.Parse(result[1].Text, CultureInfo.InvariantCulture), 14);
        Assert.Equal(new[] { "2", "1", "mat" }, new[] { result[2].Text, result[3].Text, result[4].Text });
        // Term equality compares text, type and count: mat takes 4 operands, the two values plus
        // rows and columns.
        Assert.Equal(new Term("mat", TermType.Function, 4), result[4]);
    }

    [Fact]
    public void ErrorsReturnFalse()
    {
        TNumber result = null;
        // Two arguments for a one-argument function must be refused without an error entry, while
        // a negative nmin must fail inside GSL and be logged with the method and the term.
        Assert.False(this.Numeric("gsl_sf_bessel_J0", ref result, 1, 2));
        Assert.DoesNotContain("[ERROR]", File.ReadAllText(Plugin.LogFile));
        Assert.False(this.Numeric("gsl_sf_bessel_Jn_array", ref result, -1, 2, 1));
        Assert.Contains("[ERROR] [Plugin.NumericEvaluation()] gsl_sf_bessel_Jn_array(3)", File.ReadAllText(Plugin.LogFile));
        Term[] terms = null;
        Assert.False(this.Expression(ref terms, "0", "2", "x"));
        Assert.Contains("[ERROR] [Plugin.ExpressionEvaluation()] gsl_sf_bessel_Jn_array(3)", File.ReadAllText(Plugin.LogFile));
    }

    [Fact]
    public void DisposeRemovesTheLog()
    {
        Assert.True(File.Exists(Plugin.LogFile));
        this.plugin.Dispose();
        // Dispose is expected to delete the log file.
        Assert.False(File.Exists(Plugin.LogFile));
    }
}
