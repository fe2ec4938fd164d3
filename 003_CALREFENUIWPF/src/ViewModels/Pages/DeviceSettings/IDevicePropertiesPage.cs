using CALREFEN.UI.WPF.Base;
using System;
using System.Resources;
using System.Threading.Tasks;

namespace CALREFEN.UI.WPF.ViewModels.Pages.DeviceSettings
{
    /// <summary>
    /// Device settings page that can hold unsaved edits and run device commands on behalf of a
    /// measurement system.
    /// </summary>
    public interface IDevicePropertiesPage
    {
        FrameViewModel Frame { get; }
        bool IsModified { get; }
        /// <summary>
        /// The result tells whether the save succeeded; callers should check it before treating the
        /// page as saved.
        /// </summary>
        Task<bool> SaveAsync();

        /// <summary>
        /// Executes a command related to a device in a measurement system.
        /// </summary>
        /// <param name="measurementSystemName">The measurement system that owns the device that the command creator device settings page belongs.</param>
        void ExecuteDeviceAction(string measurementSystemName, Action deviceAction, Action cancelAction = null, bool saveBeforeIfModified = false);
    }
}
