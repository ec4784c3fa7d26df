/*
 * Runs the built wrapper under mono in a new temp folder. The output shows which installer it
 * started and with which arguments, and the exit code shows whether the installer's code came
 * back. Each test gets its own folder from PrepareFolder. Run sets STANDIN_EXIT_CODE to 3, and the
 * tests expect the copied script to print its path and then one argument per line.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace BrilaLix.InstallerWrapper.Tests
{
    // Runs the built wrapper under mono in a new folder, beside the installer stand-in under the job's name.
    public class LaunchTests
    {
        /// <summary>
        /// A null name copies no installer, so the wrapper finds nothing to start.
        /// </summary>
        static string PrepareFolder(string standInName)
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            foreach (string file in new string[] { "BrilaLix.InstallerWrapper.exe", "BrilaLix.Common.dll", "libntdll.so" })
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(dir, file));
            }
            if (standInName != null)
            {
                // installer.sh is stored under the installer file name the wrapper looks for.
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "installer.sh"), Path.Combine(dir, standInName));
            }
            return dir;
        }

        static int Run(string dir, string fileName, string arguments, out string[] output)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(fileName, arguments);
            startInfo.WorkingDirectory = dir;
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            // The tests expect this 3 back, which shows the wrapper returns the installer's exit
            // code.
            startInfo.EnvironmentVariables["STANDIN_EXIT_CODE"] = "3";
            Process process = Process.Start(startInfo);
            // All output is read before WaitForExit so a full pipe cannot block the child. Empty
            // lines from the trailing newline are dropped.
            output = process.StandardOutput.ReadToEnd().Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            process.WaitForExit();
            return process.ExitCode;
        }

        [Fact]
        public void FullInstallForwardsOptionsAndParent()
        {
            string dir = PrepareFolder("BrilaLixInstaller.exe");
            string parent = Path.Combine(dir, "Setup_native_0a1b2c3d_7_QnJpbGE.exe");
            // A copy of /bin/sh with a setup-style name becomes the wrapper's parent process.
            File.Copy("/bin/sh", parent);
            string[] output;

            // With exit $? after it, mono is not the last command, so sh stays running as its
            // parent and still returns its exit code.
            int exitCode = Run(dir, parent, "-c 'mono BrilaLix.InstallerWrapper.exe -s -pf \"C:\\Program Files\\BrilaLix\" -unknown x; exit $?'", out output);

            Assert.EndsWith("BrilaLixInstaller.exe", output[0]);
            // The unknown option and its value are dropped. The parent path and the md5 and app64
            // values, taken from parts of the parent's name, follow the known options.
            Assert.Equal(new string[] { "-s", "-pf=C:\\Program Files\\BrilaLix", "-parentpath=" + parent, "-md5=0a1b2c3d", "-app64=QnJpbGE" }, output.Skip(1));
            Assert.Equal(3, exitCode);
        }

        [Fact]
        public void PartialUpdateGetsNoArguments()
        {
            string dir = PrepareFolder("BrilaLixUpdater.exe");
            string[] output;

            // Started as the updater, the installer gets no arguments, so its only output line is
            // its path.
            int exitCode = Run(dir, "mono", "BrilaLix.InstallerWrapper.exe -s -pf C:\\BrilaLix", out output);

            Assert.Single(output);
            Assert.EndsWith("BrilaLixUpdater.exe", output[0]);
            Assert.Equal(3, exitCode);
        }

        [Fact]
        public void NothingStartedExitsWithMinusOne()
        {
            string dir = PrepareFolder(null);
            string[] output;

            // The wrapper's -1 shows as 255 because Unix keeps only the low 8 bits of an exit
            // code.
            Assert.Equal(255, Run(dir, "mono", "BrilaLix.InstallerWrapper.exe", out output));

            // An installer that can't be started: the error box, on a virtual display, is closed with Return.
            File.WriteAllText(Path.Combine(dir, "BrilaLixInstaller.exe"), "not a program");
            // timeout ends the run after 60 seconds if the box never shows, and xvfb-run -a picks
            // a free display number.
            Assert.Equal(255, Run(dir, "timeout", "60 xvfb-run -a sh -c '(xdotool search --sync --onlyvisible --name \"^OK$\"; xdotool key Return) & mono BrilaLix.InstallerWrapper.exe'", out output));
        }
    }
}
