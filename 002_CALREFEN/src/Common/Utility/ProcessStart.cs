/*
 * Runs an external command with no window, closes its input and collects its standard output and
 * error as text, returning the exit code; the shorter overloads discard the text and wait up to
 * int.MaxValue milliseconds, about 24.8 days. A failed start gives exit code 0 and empty text,
 * logging any exception. It can also open Explorer with a file selected.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using CALREFEN.Common.Logging;

namespace CALREFEN.Common.Utility
{
    public static class ProcessStart
    {
        public static int Execute(string command, string argument)
        {
            string output, error;
            return Execute(command, argument, out output, out error);
        }

        public static int Execute(string command, string argument, out string output, out string error)
        {
            return Execute(command, argument, int.MaxValue, out output, out error);
        }

        public static int Execute(string command, string argument, int timeout, out string output, out string error)
        {
            var startInfo = new ProcessStartInfo
            {
                FileName = command,
                Arguments = argument,
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
            };
            Process proc = null;
            Task<string> outputTask = null;
            Task<string> errorTask = null;
            try
            {
                proc = Process.Start(startInfo);
                if (proc != null)
                {
                    // Closing input first means a child that reads standard input sees its end
                    // instead of waiting for more.
                    proc.StandardInput.Close();
                    // Both streams are drained at once so a child filling one pipe cannot stall
                    // while the other is being read.
                    outputTask = proc.StandardOutput.ReadToEndAsync();
                    errorTask = proc.StandardError.ReadToEndAsync();
                }
                proc?.WaitForExit(timeout);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            if (proc == null)
            {
                output = string.Empty;
                error = string.Empty;
                return 0;
            }
            // If an exception came after the start but before the reads began, the streams are
            // read synchronously here instead.
            output = outputTask != null ? outputTask.Result : proc.StandardOutput.ReadToEnd();
            error = errorTask != null ? errorTask.Result : proc.StandardError.ReadToEnd();
            return proc.ExitCode;
        }

        public static void OpenFileInExplorer(string path)
        {
            // The path is quoted so spaces in it stay part of the one /select argument.
            Process.Start("explorer.exe", "/select,\"" + path + "\"");
        }
    }
}
