/*
 * Loads a companion .NET assembly named gsl32.dll or gsl64.dll, chosen by process bitness, from
 * this assembly's folder, and passes SMath evaluation requests to its static
 * GNUScientificLibrary.Manager type through reflection. Initialize must run first: it loads the
 * assembly, calls Manager.Initialize and copies Manager.TermsHandled into terms, which
 * GetTermsHandled then reports. Both evaluation methods look Manager up again, match the requested
 * function by name and argument count, and forward the call, reading by-ref results back from the
 * reflection parameter array. Log lines are appended to log.txt beside the assembly, and Dispose
 * deletes that file.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Reflection;
using SMath.Math;
using SMath.Math.Numeric;
using SMath.Manager;

namespace GNUScientificLibrary
{
    public class Plugin : IPluginLowLevelEvaluation, IPluginMathNumericEvaluation, IPluginHandleEvaluation
    {
        #region Private members

        /// <summary>
        /// Starts as an empty array, so GetTermsHandled returns no terms when Initialize fails
        /// before TermsHandled is read.
        /// </summary>
        private SMath.Manager.TermInfo[] terms = new SMath.Manager.TermInfo[0];
        private SMath.Manager.AssemblyInfo[] dependences;
        /// <summary>
        /// Stays null if loading fails; both evaluation methods return false while it is null.
        /// </summary>
        private Assembly assembly;

        #endregion Private members
        #region IPluginHandleEvaluation member

        /// <summary>
        /// Returns a new array holding the loaded terms and logs each one as it is added.
        /// </summary>
        public SMath.Manager.TermInfo[] GetTermsHandled(SMath.Manager.SessionProfile sessionProfile)
        {
            List<SMath.Manager.TermInfo> list = new List<SMath.Manager.TermInfo>();
            foreach (SMath.Manager.TermInfo term in this.terms)
            {
                list.Add(term);
                LogInfo(String.Format("[Plugin.Initialize()] {0}({1}) - {2}", term.Text, term.ArgsCount, term.Description));
            }

            return list.ToArray();
        }

        #endregion IPluginHandleEvaluation member
        #region IPlugin members

        public SMath.Manager.AssemblyInfo[] Dependences
        {
            get
            {
                return this.dependences;
            }
        }

        #endregion IPlugin members
        #region Properties/methods

        public static string AssemblyDirectory
        {
            get
            {
                string codeBase = Assembly.GetExecutingAssembly().CodeBase;
                // CodeBase is a file URI, so LocalPath is used to turn it into an ordinary file
                // system path.
                Uri uri = new Uri(codeBase);
                string path = uri.LocalPath;
                return Path.GetDirectoryName(path);
            }
        }

        public string AssemblyTitle
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);

                if (attributes.Length > 0)
                {
                    AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];

                    if (titleAttribute.Title != "")
                    {
                        return titleAttribute.Title;
                    }
                }
                // Fallback when the title attribute is missing or empty: the assembly's file name
                // without its extension.
                return Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase);
            }
        }

        public static string LogFile
        {
            get
            {
                return Path.Combine(Plugin.AssemblyDirectory, "log.txt");
            }
        }

        public static string GnuScientificLibrary
        {
            get
            {
                // For example, a 64-bit process gets gsl64.dll and a 32-bit process gets
                // gsl32.dll, both in the plugin's folder.
                return Path.Combine(Plugin.AssemblyDirectory, String.Format("gsl{0}.dll", (Plugin.Is64Bit ? "64" : "32")));
            }
        }

        static bool Is64Bit
        {
            get
            {
                // An 8-byte pointer means the process runs as 64-bit.
                return (Marshal.SizeOf(typeof(System.IntPtr)) == 8);
            }
        }

        /// <summary>
        /// Any exception from the permission demand counts as no write access, so the log helpers
        /// skip writing instead of throwing.
        /// </summary>
        static bool CanWrite(string path)
        {
            System.Security.Permissions.FileIOPermission f = new System.Security.Permissions.FileIOPermission(System.Security.Permissions.FileIOPermissionAccess.Write, path);
            try
            {
                f.Demand();
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static void LogInfo(string text)
        {
            if (!Plugin.CanWrite(Plugin.LogFile))
                return;

            // The level tag is padded to "[INFO ]" so it has the same width as "[ERROR]" in
            // LogError.
            File.AppendAllText(Plugin.LogFile,
                string.Format("{0} {1} [INFO ] {2}{3}", DateTime.Now.ToShortDateString(), DateTime.Now.ToLongTimeString(), text, Environment.NewLine),
                Encoding.UTF8);
        }

        public static void LogError(string text)
        {
            if (!Plugin.CanWrite(Plugin.LogFile))
                return;

            File.AppendAllText(Plugin.LogFile,
                string.Format("{0} {1} [ERROR] {2}{3}", DateTime.Now.ToShortDateString(), DateTime.Now.ToLongTimeString(), text, Environment.NewLine),
                Encoding.UTF8);
        }

        #endregion Properties/methods
        #region IPlugin member

        public void Initialize()
        {
            // Set before the try block, so Dependences is filled even when loading the companion
            // assembly fails.
            this.dependences = new SMath.Manager.AssemblyInfo[]{
                new SMath.Manager.AssemblyInfo("SMath Studio", new Version(0, 98), new Guid("A37CBA83-B69C-4C71-9992-55FF666763BD"))
            };
            try
            {
                Version version = Assembly.GetExecutingAssembly().GetName().Version;
                // Reads the build number as days since 1 January 2000 and the revision as half the
                // seconds since midnight; Build 100 and Revision 3600 give 10 April 2000,
                // 02:00:00.
                DateTime date = new DateTime(2000, 1, 1);
                date = date.AddDays(version.Build);
                date = date.AddSeconds(2 * version.Revision);
                Plugin.LogInfo(string.Format("{0}, version {1}, {2} {3}", this.AssemblyTitle, version, date.ToLongDateString(), date.ToLongTimeString()));

                Plugin.LogInfo("[Plugin.Initialize()] Is64Bit() = " + Plugin.Is64Bit);
                // A missing file, a missing Manager type or a bad cast all land in the catch
                // below; if LoadFile already succeeded, assembly stays set while terms stays
                // empty.
                this.assembly = Assembly.LoadFile(Plugin.GnuScientificLibrary);
                Type manager = this.assembly.GetType("GNUScientificLibrary.Manager");
                manager.InvokeMember("Initialize",
                    BindingFlags.Static | BindingFlags.Public | BindingFlags.InvokeMethod, null, null, null);
                this.terms = (TermInfo[])manager.GetField("TermsHandled", BindingFlags.Static | BindingFlags.Public | BindingFlags.GetField).GetValue(null);
            }
            catch (Exception ex)
            {
                Plugin.LogError("[Plugin.Initialize()] " + ex.Message);
                return;
            }
            // Reached only on success; the count comes from the array copied from Manager.
            Plugin.LogInfo(string.Format("[Plugin.Initialize()] Successfully. {0} functions loaded.", this.terms.Length));
        }

        /// <summary>
        /// Deletes the log file and ignores any error from the check or the delete.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (System.IO.File.Exists(Plugin.LogFile))
                    System.IO.File.Delete(Plugin.LogFile);
            }
            catch { }
        }

        #endregion IPlugin member
        #region IPluginLowLevelEvaluation member

        public bool ExpressionEvaluation(Term root, Term[][] args, ref Store context, ref Term[] result)
        {
            // Only function terms are handled; anything else is declined at once with false.
            if (root.Type != TermType.Function)
            {
                return false;
            }
            if(this.assembly == null)
                return false;

            Type manager = this.assembly.GetType("GNUScientificLibrary.Manager");
            // Reads TermsHandled from Manager again on every call instead of using the cached
            // terms field.
            TermInfo[] terms = (TermInfo[])manager.GetField("TermsHandled", BindingFlags.Static | BindingFlags.Public | BindingFlags.GetField).GetValue(null);
            foreach (TermInfo term in terms)
            {
                // A term matches only when its name, function type and argument count all equal
                // the requested one, so a name with the wrong number of arguments is not
                // forwarded.
                if (new Term(term.Text, TermType.Function, term.ArgsCount).Equals(root))
                {
                    // Reflection writes by-ref arguments back into this array, so the result has
                    // to be read back from param[3]; context is not copied back.
                    object[] param = { root, args, context, result };
                    bool b = false;
                    try
                    {
                        b = (bool)manager.InvokeMember("ExpressionEvaluation",
                            BindingFlags.Static | BindingFlags.Public | BindingFlags.InvokeMethod, null, null, param);
                        result = (Term[])param[3];
                    }
                    catch (Exception ex)
                    {
                        // On an exception the error is logged with the function's name and
                        // argument count, and b keeps its value.
                        Plugin.LogError("[Plugin.ExpressionEvaluation()] " + String.Format("{0}({1}) {2}", root.Text, root.ArgsCount, ex.Message));
                    }
                    // Returns after the first matching term without checking the others.
                    return b;
                }
            }
            return false;
        }

        #endregion IPluginLowLevelEvaluation member
        #region IPluginMathNumericEvaluation member

        public bool NumericEvaluation(Term value, TNumber[] args, ref TNumber result)
        {
            if (value.Type != TermType.Function)
            {
                return false;
            }
            if(this.assembly == null)
                return false;

            Type manager = this.assembly.GetType("GNUScientificLibrary.Manager");
            TermInfo[] terms = (TermInfo[])manager.GetField("TermsHandled", BindingFlags.Static | BindingFlags.Public | BindingFlags.GetField).GetValue(null);
            foreach (TermInfo term in terms)
            {
                if (new Term(term.Text, TermType.Function, term.ArgsCount).Equals(value))
                {
                    // The last slot holds the by-ref result, which Manager replaces and which is
                    // read back as param[2] below.
                    object[] param = { value, args, result };
                    bool b = false;
                    try
                    {
                        b = (bool)manager.InvokeMember("NumericEvaluation",
                            BindingFlags.Static | BindingFlags.Public | BindingFlags.InvokeMethod, null, null, param);
                        // Manager's result is expected to be a TNumber wrapping a TMatrix; a
                        // matrix holding one element is unwrapped, so a 1×1 result becomes the
                        // plain number r.unit[0, 0], while larger matrices are returned whole.
                        TMatrix r = (TMatrix)((TNumber)param[2]).obj;
                        result = r.unit.Length == 1 ? r.unit[0, 0] : r;
                    }
                    catch (Exception ex)
                    {
                        Plugin.LogError("[Plugin.NumericEvaluation()] " + String.Format("{0}({1}) {2}", value.Text, value.ArgsCount, ex.Message));
                    }
                    return b;
                }
            }
            // No handled term matched the requested function name and argument count.
            return false;
        }

        #endregion IPluginMathNumericEvaluation member
    }
}
