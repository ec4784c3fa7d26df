/*
 * Launches the installer or updater that sits next to this wrapper with an elevation prompt, waits
 * for it, and exits with its exit code. Main prefers BrilaLixInstaller.exe. It rebuilds that
 * child's command line by passing each argument through InstallerOpt.GetArg, then appends the
 * parent process path and any hash and app values taken from the parent's file name. The updater
 * is started with no arguments. Main must set sArgs first, because both argument rebuilding and
 * the silent-launch check read it.
 */
using BrilaLix.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Windows.Forms;
using System.Linq;
using System.ComponentModel;

namespace BrilaLix.InstallerWrapper
{
    /// <summary>
    /// Holds the Win32 error code that Process.Start reports when the user declines the elevation
    /// prompt.
    /// </summary>
    enum NativeErrorCodes
    {
        OPERATION_CANCELLED_BY_USER = 1223      // An operation was cancelled by the user.
    }

    class InstallerWrapper
    {
        /// <summary>
        /// Static state shared by Main and its helpers; sArgs keeps the wrapper's own command-line
        /// arguments for the whole run.
        /// </summary>
        static InstallerOpt sOpt = null;
        static string[] sArgs = null;
        static string sInstallFileName = "BrilaLixInstaller.exe";
        static string sPartialUpdaterFileName = "BrilaLixUpdater.exe";
        static string sProductName = "BrilaLix 5";
        internal static string sRegistrySuffix = "";

        static void Main(string[] args)
        {
            Environment.ExitCode = -1;      // HandleExit replaces it with the child's exit code; an error leaves it.
            try
            {
                sArgs = args;

                int returnCode = -1;
                // The installer wins when both files exist; if neither exists, returnCode stays -1
                // and the wrapper exits with -1.
                if (System.IO.File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, sInstallFileName)))
                {
                    returnCode = RunInstallerAndWaitForExit(sInstallFileName, GetInstallerArguments());
                }
                else if (System.IO.File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, sPartialUpdaterFileName)))
                {
                    returnCode = RunInstallerAndWaitForExit(sPartialUpdaterFileName, "");
                }


                HandleExit(returnCode);
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                // With UseShellExecute and the runas verb, a declined elevation prompt surfaces
                // here as code 1223 rather than as an exit code.
                if (ex.NativeErrorCode == (int)NativeErrorCodes.OPERATION_CANCELLED_BY_USER)
                {
                    // A silent launch shows no dialog for a declined prompt and simply ends.
                    if (!CheckForSilentLaunch())
                    {
                        string message = string.Format("Error while launching {0} Installer.", sProductName);
                        message = string.Format("{0} Please restart the installer and give the requested permissions to continue installing {1}", message, sProductName);
                        MessageBox.Show(message);
                    }
                }
                else
                {
                    MessageBox.Show("Error in Installer\n" + ex);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error in Installer\n" + ex);
            }
        }

        private static bool CheckForSilentLaunch()
        {
            // Each argument must equal a flag exactly, ignoring case, so "-S" counts but "-s=1"
            // does not.
            List<string> silentArgs = new List<string>() { "-s", "-h", "/s", "/h" };
            bool silentInstall = false;
            foreach (string arg in sArgs)
            {
                if (silentArgs.Any(str => str.Equals(arg, StringComparison.InvariantCultureIgnoreCase)))
                {
                    silentInstall = true;
                    break;
                }
            }

            return silentInstall;
        }

        private static void HandleExit(int exitCode)
        {
            // Ends the process at once, so Main's remaining code and catch blocks never run after
            // a successful wait.
            Environment.Exit(exitCode);
        }

        private static int RunInstallerAndWaitForExit(string fileName, string args)
        {
            Process process = new Process();
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            startInfo.FileName = fileName;
            // The runas verb takes effect only through the shell, so UseShellExecute must stay
            // true.
            startInfo.UseShellExecute = true;
            startInfo.Arguments = args;
            startInfo.Verb = "runas";
            process.StartInfo = startInfo;
            process.Start();
            // Blocks with no timeout until the elevated child exits.
            process.WaitForExit();

            return process.ExitCode;
        }

        static string GetInstallerArguments()
        {
            string argLine = "";
            sOpt = new InstallerOpt();

            sOpt.Parse(sArgs);
            // GetArg takes i by reference and may step it past a value it consumed, so that value
            // is not read again as an option.
            for (int i = 0; i < sArgs.Length; i++)
            {
                string arg = sOpt.GetArg(sArgs, ref i);
                if (!string.IsNullOrEmpty(arg))
                {
                    argLine += arg + " ";
                }
            }
            string md5, app64;
            GetInstallerHash(out md5, out app64);
            string parentpath = ProcessDetails.CurrentProcessParentFullPath;

            // The parent path is always appended and quoted, even when md5 is empty.
            argLine = string.Format("{0} -parentpath=\"{1}\"", argLine, parentpath);

            // Both flags are added only when md5 is present; app64 may still be empty.
            if (String.IsNullOrEmpty(md5))
            {
                return argLine;
            }
            else
            {
                return string.Format("{0} -md5={1} -app64={2}", argLine, md5, app64);
            }
        }

        static void GetInstallerHash(out string md5, out string appName64)
        {
            try
            {
                string fileName = ProcessDetails.CurrentProcessParentFileName;
                appName64 = md5 = "";
                // For a parent named "setup_native_ab12_x_cd.exe", the cut-out part is
                // "ab12_x_cd", giving md5 "ab12" and appName64 "cd". Without "native_",
                // Substring(-1) throws and the catch leaves both empty.
                int index = fileName.LastIndexOf("native_");
                string md5FromFileName = fileName.Substring(index).Replace(".exe", "").Replace("native_", "");
                string[] nameParts = md5FromFileName.Split('_');
                // The second underscore part is skipped; only the first and third are used.
                if (nameParts.Length > 2)
                {
                    appName64 = nameParts[2];
                }
                md5 = nameParts[0];
            }
            catch
            {
                appName64 = md5 = "";
            }
        }

        public static bool IsAdministrator()
        {
            bool isAdmin = false;
            try
            {
                WindowsIdentity identity = WindowsIdentity.GetCurrent();
                if (identity == null)
                {
                    return false;
                }

                WindowsPrincipal principal = new WindowsPrincipal(identity);
                isAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch (UnauthorizedAccessException)
            {
                isAdmin = false;
            }
            catch (Exception)
            {
                isAdmin = false;
            }

            return isAdmin;
        }
    }

    /// <summary>
    /// GetArg looks up option names among these public fields; the field type decides how an option
    /// is re-emitted.
    /// </summary>
    public class InstallerOpt : GetOpt
    {
        public bool s;
        public string pf = string.Empty;
        public string pd = string.Empty;
        public string md5 = string.Empty;
        public string c = string.Empty;
        public bool receiveEmailNotification;
        public string parentpath = string.Empty;
        public string app64 = string.Empty;
        public bool skipSysPrep;
        public bool skipShortcuts;
        public bool skipBinaryShortcuts;
        public string defaultImageName = "Nougat32";
        public string imageToLaunch = "Nougat32";
        public string machineID = string.Empty;
        public string versionMachineID = string.Empty;
        public string pddir = string.Empty;
        public string country = string.Empty;
        public string appToLaunch = "bs5";
        public string bsxVersion = string.Empty;

        /// <summary>
        /// Re-emits one argument for the child's command line. Bool options pass through as typed,
        /// string options become -name="value", and unknown, empty or failing options yield null,
        /// which the caller drops.
        /// </summary>
        public string GetArg(string[] args, ref int index)
        {
            try
            {
                int pos = OptionPos(args[index]);
                object obj = null;
                string name = args[index].Substring(pos, args[index].Length - pos);
                SplitOptionAndValue(ref name, ref obj);
                FieldInfo field = GetMemberField(name);
                if (field != null)
                {
                    if (field.FieldType == typeof(bool))
                    {
                        return args[index];
                    }
                    if (field.FieldType == typeof(string))
                    {
                        // With no inline value, the next argument becomes the value and index
                        // advances. A missing next argument throws, and the catch returns null.
                        string s = (obj != null) ? ((string)obj) : args[++index];
                        if (s == null || s.Length == 0)
                        {
                            return null;
                        }
                        // Outer quotes are trimmed and trailing backslashes doubled: C:\dir\
                        // becomes -pd="C:\dir\\", so the closing quote is not read as escaped.
                        return string.Format("-{0}=\"{1}\"", name, System.Text.RegularExpressions.Regex.Replace(s.TrimEnd('"'), @"\\+$", "$0$0"));
                    }
                }
            }
            catch
            {
            }
            return null;
        }
    }
}
