/*
 * Checks whether the OS is major version 6 or later and whether the current Windows user holds the
 * built-in Administrator role. It also starts processes through the shell with the "runas" verb,
 * so Windows asks for elevation. Each launcher uses the current working directory. The two that
 * take a path fall back to the entry assembly's location when that path is null or empty. One
 * relaunches the current application and then shuts down the WPF application, one only starts the
 * process, and one waits a bounded time for it to exit.
 */
using System.Diagnostics;
using System.Reflection;
using System.Security.Principal;
using System.Windows;
#region

using CALREFEN.Common;

#endregion

namespace CALREFEN.Toolkit.Security
{
    using Application = System.Windows.Application;
    using Process = System.Diagnostics.Process;

    public static class SecurityUtitlity
    {
        public static bool IsVistaOrHigher()
        {
            // Compares only the major number, so 6.1 gives true and 5.1 gives false.
            return System.Environment.OSVersion.Version.Major >= 6;
        }

        /// <summary>
        /// Determines whether the current user a windows administrator.
        /// </summary>
        public static bool IsAdmin()
        {
            var identity = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        public static void RestartElevated(string withCommandLineArguments)
        {
            // UseShellExecute must be true for the "runas" verb to take effect.
            var info = new ProcessStartInfo
            {
                UseShellExecute = true,
                WorkingDirectory = System.Environment.CurrentDirectory,
                FileName = Assembly.GetEntryAssembly().Location,
                Verb = "runas",
                Arguments = withCommandLineArguments,
            };

            Process.Start(info);
            // Shutdown runs only after Process.Start returns. If the user declines the elevation
            // prompt, Start throws and this instance keeps running.
            Application.Current.Shutdown(0);
        }

        public static void StartElevated(string executablePath, string withCommandLineArguments)
        {
            var info = new ProcessStartInfo
            {
                UseShellExecute = true,
                WorkingDirectory = System.Environment.CurrentDirectory,
                FileName = string.IsNullOrEmpty(executablePath) ? Assembly.GetEntryAssembly().Location : executablePath,
                Verb = "runas",
                Arguments = withCommandLineArguments,
            };

            Process.Start(info);
        }

        public static void StartElevatedAndWaitForTermination(string executablePath, string withCommandLineArguments, int waitMs)
        {
            var info = new ProcessStartInfo
            {
                UseShellExecute = true,
                WorkingDirectory = System.Environment.CurrentDirectory,
                FileName = string.IsNullOrEmpty(executablePath) ? Assembly.GetEntryAssembly().Location : executablePath,
                Verb = "runas",
                Arguments = withCommandLineArguments,
            };

            var p = Process.Start(info);
            // Returns once the timeout passes, even if the child is still running. The child is
            // not killed, and the timed-out result is ignored.
            p.WaitForExit(waitMs);
        }
    }
}
