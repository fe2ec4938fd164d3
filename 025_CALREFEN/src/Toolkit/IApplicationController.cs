namespace CALREFEN.Toolkit
{
	using System;

	using CALREFEN.Common;
	using CALREFEN.Common.Data;
	using CALREFEN.Composables;
	using CALREFEN.Configuration;
	using CALREFEN.Driver;
	using CALREFEN.Toolkit.Configuration;
	using CALREFEN.Toolkit.Control;
	using CALREFEN.Toolkit.Interface;
	using CALREFEN.Toolkit.Process;
	using CALREFEN.Toolkit.Storage;

	/// <summary>
	/// Defines a base interface for application controllers.
	/// </summary>
	public interface IApplicationController : IComposable, IUnique, IDisposable, IInitializable, IIsInitialized, IDiagnosticCaseProvider, IConfigurable
	{
		#region Methods

		/// <summary>
		/// Gets the last error.
		/// </summary>
		/// <returns></returns>
		ApplicationControllerException GetLastError();

		/// <summary>
		/// Resets the last error message
		/// </summary>
		void ResetError();

		#endregion

		#region properties

		/// <summary>
		/// Tags is an array, so a caller can change its elements even though the property has no
		/// setter.
		/// </summary>
		string DisplayName { get; }

		string SapNumber { get; }

		string[] Tags { get; }

		/// <summary>
		/// Specifies which renderer to use for rendering
		/// </summary>
		RendererKind Renderer { get; }

		/// <summary>
		/// Gets the configuration provider.
		/// </summary>
		/// <value>
		/// The configuration provider.
		/// </value>
		IConfigurationProvider ConfigurationProvider { get; }

		/// <summary>
		/// Gets the user repository.
		/// </summary>
		/// <value>
		/// The user repository.
		/// </value>
		IDirectoryRepository ApplicationRepository { get; }

		/// <summary>
		/// Gets the equipment.
		/// </summary>
		/// <value>
		/// The equipment.
		/// </value>
		IEquipment Equipment { get; }

		/// <summary>
		/// These two collections have setters, unlike the other members, so the whole collection
		/// can be replaced after construction.
		/// </summary>
		IComposableCollection<IProcessController> ProcessControllers { get; set; }

		IComposableCollection<IProcessPerformanceMonitor> ProcessPerformanceMonitors { get; set; }

		/// <summary>
		/// Gets information provider.
		/// </summary>
		/// <value>
		/// The information provider.  
		/// </value>
		IInformationProvider InformationProvider { get; }

		/// <summary>
		/// Gets the event manager, which is responsible 
		/// for publishing events across the entire application.
		/// </summary>
		/// <value>
		/// The event manager.
		/// </value>
		IEventManager EventManager { get; }

		/// <summary>
		/// Gets the application information.
		/// </summary>
		/// <value>
		/// The application information.
		/// </value>
		ApplicationInfo ApplicationInfo { get; }

		/// <summary>
		/// Gets the control provider.
		/// </summary>
		/// <value>
		/// The control provider.
		/// </value>
		IControlProvider ControlProvider { get; }
		#endregion
	}
}
