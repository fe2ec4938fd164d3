using System.Diagnostics;
using System.Text;
using CALREFEN.Common.Logging;

namespace CALREFEN.Common.Utility
{
    public static class ProcessStart
    {
        /// <summary>
        /// Execute command-line process
        /// </summary>
        /// <param name="command">command to execute</param>
        /// <param name="argument">underlying arguments/parameters</param>
        /// <returns>exit code</returns>
        public static int Execute(string command, string argument)
        {
            string output, error;
            return Execute(command, argument, out output, out error);
        }

        /// <summary>
        /// Execute command-line process
        /// </summary>
        /// <param name="command">command to execute</param>
        /// <param name="argument">underlying arguments/parameters</param>
        /// <param name="output">standard output as string</param>
        /// <param name="error">error output as string</param>
        /// <returns>exit code</returns>
        public static int Execute(string command, string argument, out string output, out string error)
        {
            return Execute(command, argument, int.MaxValue, out output, out error);
        }

        /// <summary>
        /// /// Execute command-line process
        /// </summary>
        /// <param name="command">command to execute</param>
        /// <param name="argument">underlying arguments/parameters</param>
        /// <param name="timeout">timeout in milliseconds, exit command when elapsed time reached (value of int.MaxValue is infinity)</param>
        /// <param name="output">standard output as string</param>
        /// <param name="error">error output as string</param>
        /// <returns>exit code</returns>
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

            System.Diagnostics.Process process = null;
            var outputBuffer = new StringBuilder();
            var errorBuffer = new StringBuilder();
            // Stays 0 if starting fails or ExitCode cannot be read. Errors are logged, not thrown,
            // so 0 alone does not prove success.
            var exitCode = 0;

            try
            {
                using (process = System.Diagnostics.Process.Start(startInfo))
                {
                    // Nothing is written to the input; closing it lets a tool that reads it to the end exit.
                    process.StandardInput.Close();
                    // Read the output stream first and then wait. (To avoid deadlock says Microsoft!)
                    process.OutputDataReceived += (sender, eventArgs) => outputBuffer.AppendLine(eventArgs.Data);
                    // Data is null at end of stream, so each buffer ends with an extra empty line.
                    process.ErrorDataReceived += (sender, eventArgs) => errorBuffer.AppendLine(eventArgs.Data);
                    
                    // Both streams are drained asynchronously so a full pipe cannot block the
                    // child while we wait.
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                    
                    //Wait until Process.ExitCode ready
                    if (timeout == int.MaxValue)
                        process?.WaitForExit();
                    else
                        process?.WaitForExit(timeout);

                    //Read ExitCode
                    exitCode = process.ExitCode;
                }
            }
            catch (System.Exception x)
            {
                // If the wait times out, ExitCode throws because the process has not exited. That
                // lands here, and 0 is returned.
                Logger.Error(x);
            }

            output = outputBuffer.ToString();
            error = errorBuffer.ToString();

            return exitCode;
        }

        public static void OpenFileInExplorer(string path)
        {
            // /select, opens the containing folder with the file highlighted. The quotes keep
            // paths with spaces as one argument.
            System.Diagnostics.Process.Start("explorer.exe", @"/select," + @"""" + path + @"""");
        }

        public static void OpenFolderInExplorer(string path)
        {
            // Quoted so folders with spaces open as a single argument.
            System.Diagnostics.Process.Start("explorer.exe", @"" + @"""" + path + @"""");
        }
    }
}
