using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace CALREFEN.Platform.Windows
{
    /// <summary>
    /// Lets Windows find the native libraries that a program keeps in a folder beside it.
    /// </summary>
    public static class DllDirectoryUtility
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool SetDllDirectory(string pathName);

        /// <summary>
        /// Adds the folder subDirectoryName beside the assembly's file to the native library search
        /// path of the process.
        /// </summary>
        public static void SetDllDirectory(Assembly assembly, string subDirectoryName)
        {
            SetDllDirectory(Path.Combine(Path.GetDirectoryName(assembly.Location) ?? string.Empty, subDirectoryName));
        }
    }
}
