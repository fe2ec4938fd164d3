using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;


namespace CALREFEN.Common.Utility
{
    using Process = System.Diagnostics.Process;

    public static class SecurityUtility
    {
        /// <summary>
        /// Determines if the user has administrator privileges.
        /// <value>true if the user has administrator privileges; otherwise, false.</value>
        /// </summary>
        public static bool IsAdmin()
        {
            // Only Windows checks group membership. Linux and macOS always report false, and any
            // other platform throws.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                var identity = WindowsIdentity.GetCurrent();
                var principal = new WindowsPrincipal(identity);
                // Checks the current token, so an unelevated process of an administrator user gets
                // false.
                return principal.IsInRole(WindowsBuiltInRole.Administrator);                
            }

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                return false;
            }

            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                return false;
            }

            throw new System.PlatformNotSupportedException("Unexpected platform, expecetd Windows, Linux or MacOs!");
        }

        /// <summary>
        /// Execute the current process elevated (administrator).
        /// </summary>
        public static void RestartElevated(string withCommandLineArguments)
        {
            // "runas" with shell execute raises the elevation prompt. If the user declines,
            // Process.Start throws a Win32Exception.
            Process.Start(new ProcessStartInfo
            {
                UseShellExecute = true,
                WorkingDirectory = System.Environment.CurrentDirectory,
                FileName = Assembly.GetEntryAssembly().Location,
                Verb = "runas", // start as administrator
                Arguments = withCommandLineArguments
            });
            // don't forget to close current process
            Process.GetCurrentProcess().CloseMainWindow();
        }

        /// <summary>
        /// Execute a new process elevated (administrator).
        /// </summary>
        public static void StartElevated(string executablePath, string withCommandLineArguments)
        {
            // Starts the given executable (the entry assembly's file when none is given) elevated
            // with the given arguments and returns without waiting.
            Process.Start(new ProcessStartInfo
            {
                UseShellExecute = true,
                WorkingDirectory = System.Environment.CurrentDirectory,
                FileName = string.IsNullOrEmpty(executablePath) ? Assembly.GetEntryAssembly().Location : executablePath,
                Verb = "runas", // start as administrator
                Arguments = withCommandLineArguments
            });
        }

        /// <summary>
        /// Execute a new process elevated (administrator).
        /// </summary>
        public static void StartElevatedAndWaitForTermination(string executablePath, string withCommandLineArguments, int waitMs)
        {
            // Starts the given executable (when none is given, the entry assembly path with ".dll"
            // replaced by ".exe"), then blocks for up to waitMs milliseconds. A timeout is not reported.
            Process.Start(new ProcessStartInfo
            {
                UseShellExecute = true,
                WorkingDirectory = System.Environment.CurrentDirectory,
                FileName = string.IsNullOrEmpty(executablePath) ? Assembly.GetEntryAssembly().Location.Replace(".dll", ".exe") : executablePath,
                Verb = "runas", // start as administrator
                Arguments = withCommandLineArguments
            }).WaitForExit(waitMs);
        }

    }
}
