/*
 * Describes one program to launch and turns it into the ProcessStartInfo that ApplicationHandle
 * starts.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using CALREFEN.Common.Repository;

namespace CALREFEN.Toolkit.Application
{
    public class LaunchItem
    {
        public string Name { get; set; }

        public string Path { get; set; }

        public string WorkingDirectory { get; set; }

        public ICollection<string> Parameters { get; set; }

        public bool CloseOnExit { get; set; } = true;

        public string WindowState { get; set; }

        public int Delay { get; set; }

        public string RestartBehavior { get; set; }

        public ProcessStartInfo GetProcessStartInfo(IDirectoryRepository appDataRepository)
        {
            // Arguments are the Parameters joined by single spaces, so ["-v", "-p 5"] gives "-v -p
            // 5"; null Parameters give an empty string.
            var info = new ProcessStartInfo
            {
                FileName = Path,
                Arguments = Parameters == null ? string.Empty: string.Join(" ", Parameters),
            };
            info.EnvironmentVariables.Add("%AppData%", appDataRepository.GetPath());
            info.EnvironmentVariables.Add("%CWD%", System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly()?.Location));

            // An empty WorkingDirectory falls back to the folder of Path, so C:\Tools\app.exe
            // gives C:\Tools; a null folder result becomes an empty string.
            info.WorkingDirectory = string.IsNullOrEmpty(WorkingDirectory) ? System.IO.Path.GetDirectoryName(Path) ?? string.Empty : WorkingDirectory;

            // WindowState must match "minimized", "maximized" or "hidden" exactly, case included;
            // any other value, or null, gives Normal.
            info.WindowStyle = WindowState == "minimized" ? ProcessWindowStyle.Minimized :
                WindowState == "maximized" ? ProcessWindowStyle.Maximized :
                WindowState == "hidden" ? ProcessWindowStyle.Hidden : ProcessWindowStyle.Normal;
            // Shell execution must be off for the environment variables added above to reach the
            // new process.
            info.UseShellExecute = false;

            return info;
        }
    }

    public class LaunchItemCollection : List<LaunchItem>
    {
        public LaunchItemCollection() { } 
        public LaunchItemCollection(IEnumerable<LaunchItem> collection) : base(collection) { }
    }
}
