using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using CALREFEN.Common.Logging;

namespace CALREFEN.Common.Utility
{
    using Process = System.Diagnostics.Process;

    public static class ProcessUtility
    {
        /// <summary>
        /// Tells AttachConsole to use the console of the parent process.
        /// </summary>
        const int ATTACH_PARENT_PROCESS = -1;

        /// <summary>
        /// SetLastError lets callers read the failure reason with Marshal.GetLastWin32Error after a
        /// false return.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool AttachConsole(int dwProcessId);

        /// <summary>
        /// Executes a console process from the command-line.
        /// </summary>
        /// <param name="command">The command to execute.</param>
        /// <param name="arguments">The command arguments.</param>
        /// <param name="timeout">Time to wait for the process to finish.</param>
        /// <param name="outputEncoding">The text encoding of the console process.</param>
        /// <returns>The standard output of the process.</returns>
        public static string ExecuteProcess(string command, string arguments, int timeout, Encoding outputEncoding = null)
        {
            try
            {
                // Run the process without a window, reading the standard output;
                // start the process, wait for completion, return the output.
                using (var process = new System.Diagnostics.Process())
                {
                    // Null keeps the default encoding for the redirected output.
                    if (outputEncoding != null) process.StartInfo.StandardOutputEncoding = outputEncoding;
                    process.StartInfo.FileName = command;
                    process.StartInfo.Arguments = arguments;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.Start();
                    // Output is read while waiting, so a child that writes much does not block.
                    // On timeout the process is stopped so that its output closes.
                    var output = process.StandardOutput.ReadToEndAsync();
                    if (!process.WaitForExit(timeout))
                    {
                        try
                        {
                            process.Kill();
                        }
                        catch (InvalidOperationException)
                        {
                        }
                    }
                    return output.Result;
                }
            }
            catch (Exception x)
            {
                // Failures are logged at information level and turned into an empty string, so
                // callers cannot tell them apart from empty output.
                Logger.Information(x, false);
                return string.Empty;
            }
        }
        
        /// <summary>
        /// Executes a console process from the command-line.
        /// </summary>
        /// <param name="command">The command to execute.</param>
        /// <param name="arguments">The command arguments.</param>
        /// <param name="outputEncoding">The text encoding of the console process.</param>
        public static void ExecuteProcessAsync(string command, string arguments, Encoding outputEncoding = null)
        {
            try
            {
                // Run the process without a window, redirecting the standard output;
                // start the process without waiting for completion.
                using (var process = new System.Diagnostics.Process())
                {
                    if (outputEncoding != null) process.StartInfo.StandardOutputEncoding = outputEncoding;
                    process.StartInfo.FileName = command;
                    process.StartInfo.Arguments = arguments;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.RedirectStandardOutput = true;
                    // Disposing the Process object releases only the local handle. The started
                    // child keeps running.
                    process.Start();
                    // The output is read and discarded in the background so the child can keep writing.
                    process.StandardOutput.ReadToEndAsync();
                }
            }
            catch (Exception x)
            {
                Logger.Information(x, false);
            }
        }
        
        /// <summary>
        /// Determins if the current executable is 64 Bit or 32 Bit.
        /// </summary>
        public static bool Is64BitProcess => Environment.Is64BitProcess;

        /// <summary>
        /// Returns the Win32 result unchanged. On false, the reason is in the last Win32 error.
        /// </summary>
        public static bool AttachProcessToConsole(int dwProcessId) => AttachConsole(dwProcessId);
        public static bool AttachProcessToConsole() => AttachProcessToConsole(ATTACH_PARENT_PROCESS);
    }
}
