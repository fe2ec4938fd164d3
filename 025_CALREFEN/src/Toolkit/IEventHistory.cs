namespace CALREFEN.Toolkit
{
	using System;

	using CALREFEN.Common.Data;
	using CALREFEN.Composables;
	using CALREFEN.Toolkit.Interface;
	using CALREFEN.Toolkit.Storage;

	/// <summary>
	/// Defines a log manager interface.
	/// </summary>
	public interface IEventHistory : IComposable, IUnique, IDisposable, IInitializable, IIsInitialized, ISystemInformationProvider, IDiagnosticCaseProvider
	{
		#region Properties

		/// <summary>
		/// Gets or sets the maximum number of items to hold in memory.
		/// </summary>
		/// <value>
		/// The size of the cache.
		/// </value>
		/// <remarks>A value of <c>-1</c> indicates that the 
		/// amount of items is only limited by the local machines
		/// storage.</remarks>
		int MaxItemCount { get; }

		/// <summary>
		/// Gets the error available output configuration.
		/// </summary>
		/// <value>
		/// The error available output configuration.
		/// </value>
		DigitalOutConfiguration ErrorAvailableOutputConfiguration { get; }

		/// <summary>
		/// Gets the warning available output configuration.
		/// </summary>
		/// <value>
		/// The warning available output configuration.
		/// </value>
		DigitalOutConfiguration WarningAvailableOutputConfiguration { get; }

		/// <summary>
		/// Gets the information available output configuration.
		/// </summary>
		/// <value>
		/// The information available output configuration.
		/// </value>
		DigitalOutConfiguration InformationAvailableOutputConfiguration { get; }

		#endregion

		#region Methods
		/// <summary>
		/// The repository has no getter here; it reaches the event history only through this
		/// method.
		/// </summary>
		void SetDirectoryRepository(IDirectoryRepository directoryRepository);
		#endregion
	}
}
