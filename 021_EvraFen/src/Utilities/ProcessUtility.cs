using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace EvraFen.Utilities
{
    public static class ProcessUtility
    {
        /// <summary>
        /// AttachConsole with -1 attaches to the console of the parent process.
        /// </summary>
        private const int ATTACH_PARENT_PROCESS = -1;

        [DllImport("user32.dll", SetLastError = true)]
        public static extern uint GetWindowThreadProcessId(System.IntPtr hWnd, out uint lpdwProcessId);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool AttachConsole(int dwProcessId);

        /// <summary>
        /// Executes the process with given command and arguments on windows os, waiting for a maxTime (ms) for the process to end
        /// </summary>
        /// <param name="command">e. g. "dir"</param>
        /// <param name="arguments">e. g. "c:"</param>
        /// <param name="timeout">in ms e. g. 10.000</param>
        public static string ExecuteProcess(string command, string arguments, int timeout, Encoding outputEncoding = null)
        {
            try
            {
                using (var p = new Process())
                {
                    if (outputEncoding != null)
                    {
                        p.StartInfo.StandardOutputEncoding = outputEncoding;
                    }
                    p.StartInfo.FileName = command;
                    p.StartInfo.Arguments = arguments;
                    // UseShellExecute must be false to redirect output; the command must then be
                    // an executable, not a shell built-in such as dir.
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.CreateNoWindow = true;
                    p.StartInfo.RedirectStandardOutput = true;
                    p.Start();
                    // Output is read while waiting, so a child that writes much does not block.
                    // On timeout the process is stopped so that its output closes.
                    var output = p.StandardOutput.ReadToEndAsync();
                    if (!p.WaitForExit(timeout))
                    {
                        try
                        {
                            p.Kill();
                        }
                        catch (System.InvalidOperationException)
                        {
                        }
                    }
                    return output.Result;
                }
            }
            catch (System.Exception)
            {
                // Every failure, such as a command that cannot be found, gives an empty string,
                // the same as a program that prints nothing.
                return string.Empty;
            }
        }

        /// <summary>
        /// Executes the process with given command and arguments on windows os, without waiting for the process to be finished
        /// </summary>
        /// <param name="command">e. g. "dir"</param>
        /// <param name="arguments">e. g. "c:"</param>
        public static void ExecuteProcessAsync(string command, string arguments, Encoding outputEncoding = null)
        {
            try
            {
                using (var p = new Process())
                {
                    if (outputEncoding != null)
                    {
                        p.StartInfo.StandardOutputEncoding = outputEncoding;
                    }
                    p.StartInfo.FileName = command;
                    p.StartInfo.Arguments = arguments;
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.CreateNoWindow = true;
                    p.StartInfo.RedirectStandardOutput = true;
                    // Disposing the Process object after Start does not end the child process.
                    p.Start();
                    // The output is read and discarded in the background so the child can keep writing.
                    p.StandardOutput.ReadToEndAsync();
                }
            }
            catch (System.Exception)
            {
            }
        }

        public static bool Is64BitProcess
        {
            get
            {
                return System.Environment.Is64BitProcess;
            }
        }

        public static bool AttachProcessToConsole(int dwProcessId)
        {
            // Returns false if the process already has a console or the target has none; the cause
            // is left in the last Win32 error.
            return AttachConsole(dwProcessId);
        }

        public static bool AttachProcessToConsole()
        {
            return AttachProcessToConsole(ATTACH_PARENT_PROCESS);
        }

        /// <summary>
        /// Opens the windows explorer and displays the file parent path.
        /// </summary>
        /// <param name="file">The file.</param>
        public static void OpenWindowsExplorerOnFileLocation(string file)
        {
            // Opens the folder of the file; nothing happens if that folder does not exist.
            OpenWindowsExplorerOnDirectory(Path.GetDirectoryName(file));
        }

        /// <summary>
        /// Opens the windows explorer and displays the file path.
        /// </summary>
        /// <param name="path">The path.</param>
        public static void OpenWindowsExplorerOnDirectory(string path)
        {
            if (Directory.Exists(path))
            {
                Process.Start("explorer.exe", path);
            }
        }
    }
}
