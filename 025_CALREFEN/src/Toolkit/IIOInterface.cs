namespace CALREFEN.Toolkit
{
	using System;

	using CALREFEN.Composables;
	/// <summary>
	/// Defines a base input/output interface for process controllers.
	/// </summary>
	public interface IIOInterface : IComposable, IUnique, IDisposable, IInitializable, IIsInitialized
	{
		#region Properties

		/// <summary>
		/// Gets a value indicating whether this instance 
		/// is ready for processing.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is ready; otherwise, <c>false</c>.
		/// </value>
		bool IsReady { get; }

		/// <summary>
		/// Gets a value indicating whether this instance is started.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is started; otherwise, <c>false</c>.
		/// </value>
		bool IsStarted { get; }

		/// <summary>
		/// Gets a value indicating whether this instance is imput/output interface.
		/// </summary>
		/// <value>
	/// 	<c>true</c> if this instance is input/output interface; otherwise, <c>false</c>.
		/// </value>
		bool DoStart { get;}

		/// <summary>
		/// Gets the event manager, which is responsible 
		/// for publishing events across the products 
		/// controlled by the process controller.
		/// </summary>
		/// <value>
		/// The event manager.
		/// </value>
		IEventManager EventManager { get; }

		#endregion

		#region Methods

		/// <summary>
		/// Starts this instance.
		/// </summary>
		void Start();

		/// <summary>
		/// Stops this instance.
		/// </summary>
		void Stop();

		/// <summary>
		/// Writes the data.
		/// </summary>
		/// <param name="data">The data.</param>
		void WriteData(object data);

		#endregion
	}
}
