/*
 * Binds two Bessel functions of the native GSL library and evaluates them for the host. Initialize
 * publishes the handled terms and turns GSL's abort-on-error handler off. NumericEvaluation calls
 * the native function on double arguments and wraps the values in a one-column matrix.
 * ExpressionEvaluation first reduces each argument's terms to a number in the given context and
 * then reuses NumericEvaluation. Initialize must run first so that GSL failures come back as
 * status codes.
 */
using System;
using System.Runtime.InteropServices;
using SMath.Manager;
using SMath.Math;
using SMath.Math.Numeric;

namespace GNUScientificLibrary
{
    public static class Manager
    {
        #region GNU Scientific Library

        [DllImport("gsl")]
        private static extern IntPtr gsl_set_error_handler_off();

        [DllImport("gsl")]
        private static extern IntPtr gsl_strerror(int status);

        [DllImport("gsl")]
        private static extern double gsl_sf_bessel_J0(double x);

        [DllImport("gsl")]
        private static extern int gsl_sf_bessel_Jn_array(int nmin, int nmax, double x, [Out] double[] result_array);

        #endregion GNU Scientific Library
        #region Plugin members

        public static TermInfo[] TermsHandled;

        public static void Initialize()
        {
            Manager.TermsHandled = new TermInfo[]{
                new TermInfo("gsl_sf_bessel_J0", 1, "J0(x), the regular cylindrical Bessel function of zeroth order of the real number x"),
                new TermInfo("gsl_sf_bessel_Jn_array", 3, "J_n(x) for n = nmin..nmax, the regular cylindrical Bessel functions of orders nmin to nmax (integers) of the real number x, as a column vector")
            };
            // P/Invoke binds the library on its first call, so a missing gsl library surfaces here
            // as DllNotFoundException, after TermsHandled has already been set.
            Manager.gsl_set_error_handler_off();
        }

        public static bool NumericEvaluation(Term value, TNumber[] args, ref TNumber result)
        {
            double[] values;
            if (value.Text == "gsl_sf_bessel_J0")
            {
                values = new double[] { Manager.gsl_sf_bessel_J0(((TDouble)args[0].obj).D) };
            }
            else
            {
                // Every name other than gsl_sf_bessel_J0 lands here, and the orders are truncated
                // toward zero. For example, nmin 0 and nmax 2 give three slots, for J0(x), J1(x)
                // and J2(x).
                int nmin = (int)((TDouble)args[0].obj).D;
                int nmax = (int)((TDouble)args[1].obj).D;
                values = new double[nmax - nmin + 1];
                int status = Manager.gsl_sf_bessel_Jn_array(nmin, nmax, ((TDouble)args[2].obj).D, values);
                // A non-zero status, as for a negative nmin, becomes an ArithmeticException
                // carrying GSL's own message.
                if (status != 0)
                    throw new ArithmeticException(Marshal.PtrToStringAnsi(Manager.gsl_strerror(status)));
            }

            // Both branches give an n×1 column, so J0 yields a 1×1 matrix.
            TNumber[,] unit = new TNumber[values.Length, 1];
            for (int i = 0; i < values.Length; i++)
                unit[i, 0] = new TDouble(values[i]);
            result = new TMatrix(unit);
            return true;
        }

        public static bool ExpressionEvaluation(Term root, Term[][] args, ref Store context, ref Term[] result)
        {
            TNumber[] numbers = new TNumber[args.Length];
            for (int i = 0; i < args.Length; i++)
                numbers[i] = SMath.Math.Computation.NumericCalculation(args[i], context);
            TNumber answer = null;
            bool b = Manager.NumericEvaluation(root, numbers, ref answer);
            // The matrix is turned back into terms for the host; a 2×1 result gives both values,
            // then "2", "1" and a mat function.
            result = answer.obj.ToTerms();
            return b;
        }

        #endregion Plugin members
    }
}
