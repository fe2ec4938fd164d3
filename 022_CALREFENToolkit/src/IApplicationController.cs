using CALREFEN.Composables;
using CALREFEN.Common;
using CALREFEN.Common.Repository;
using CALREFEN.Driver;
using CALREFEN.Exceptions;
using CALREFEN.Interface;
using CALREFEN.Toolkit.Configuration;
using CALREFEN.Toolkit.Control;
using CALREFEN.Toolkit.Process;
using CALREFEN.Toolkit.Storage;

namespace CALREFEN.Toolkit
{
    /// <summary>
    /// Interface for an application manager.
    /// </summary>
    public interface IApplicationController : IComposable, IUnique, IDiagnosticCaseProvider, IConfigurable
    {
        /// <summary>
        /// Gets the last error happened...
        /// </summary>
        /// <returns>last error</returns>
        ApplicationControllerException GetLastError();

        /// <summary>
        /// Resets the last error.
        /// </summary>
        void ResetError();

        /// <summary>
        /// These identifying strings are get-only here, so only the implementing controller decides
        /// their values.
        /// </summary>
        string DisplayName { get; }
        string SapNumber { get; }

        string SystemId { get; }

        string[] Tags { get; }


        /// <summary>
        /// Gets the configuration provider.
        /// </summary>
        /// <value>
        /// The configuration provider.
        /// </value>
        IConfigurationProvider ConfigurationProvider { get; }


        /// <summary>
        /// Gets the application config repository.
        /// </summary>
        /// <value>The application repository.</value>
        IDirectoryRepository ApplicationRepository { get; }


        /// <summary>
        /// The equipment of this controller, hopefully not <see langword="null"/>.
        /// </summary>
        IEquipment Equipment { get; }


        /// <summary>
        /// Gets or sets all process controllers.
        /// </summary>
        /// <value>
        /// The process controllers.
        /// </value>
        IComposableCollection<IProcessController> ProcessControllers { get; set; }


        /// <summary>
        /// Gets a collection of all performance monitors.
        /// </summary>
        IComposableCollection<IProcessPerformanceMonitor> ProcessPerformanceMonitors { get; set; }


        /// <summary>
        /// Gets the information provider.
        /// </summary>
        /// <value>
        /// The information provider.
        /// </value>
        IInformationProvider InformationProvider { get; }


        /// <summary>
        /// Gets the event manger for the controller.
        /// </summary>
        /// <value>The EventManager for the controller.</value>
        IEventManager EventManager { get; }


        /// <summary>
        /// Gets information about the currently used application.
        /// </summary>
        ApplicationInfo ApplicationInfo { get; }


        /// <summary>
        /// Gets a provider for controlling the application's operation state.
        /// </summary>
        IControlProvider ControlProvider { get; }
    }
}
