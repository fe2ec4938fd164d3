using CALREFEN.Toolkit.Application;

namespace CALREFEN.Toolkit.Interfaces
{
    /// <summary>
    /// An external program the application starts and watches.
    /// </summary>
    public interface IManagedApplication
    {
        /// <summary>
        /// Describes how the program is launched.
        /// </summary>
        LaunchItem GetLaunchItem();
    }
}
