using System.Runtime.InteropServices;

namespace CALREFEN.Common.Service
{
    /// <summary>
    /// SC_ACTION structure
    /// </summary>
    /// <remarks>http://msdn.microsoft.com/en-us/library/windows/desktop/ms685127(v=vs.85).aspx</remarks>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct SC_ACTION
    {
        /// <summary>
        /// Type
        /// </summary>
        public int Type;
        /// <summary>
        /// Delay in milliseconds.
        /// </summary>
        public int Delay;
    }
}
