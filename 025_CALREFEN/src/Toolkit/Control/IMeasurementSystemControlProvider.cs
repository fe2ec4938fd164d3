namespace CALREFEN.Toolkit.Control
{
	using System.Collections.Generic;
	using System.ServiceModel;

    using CALREFEN.Math.Calculation;
    using CALREFEN.Toolkit.Product;

	/// <summary>
	/// Defines a view interface 
	/// for process controllers.
	/// </summary>
	[ServiceContract]
	[ServiceKnownType(typeof(ProductDescription))]
    [ServiceKnownType(typeof(ProductDefinition))]
    public interface IMeasurementSystemControlProvider
	{
		#region Properties

		/// <summary>
		/// Gets the names.
		/// </summary>
		/// <value>
		/// The names.
		/// </value>
        string[] Names
		{
			// An attributed getter is exposed as a WCF operation. WCF needs unique operation names
			// in a contract, so the overloads here carry explicit names. For example,
			// GetIsRunning(string) is "GetIsSystemRunning", which differs from "GetIsRunning" in
			// IControlProvider. Renaming them changes the wire contract.
			[OperationContract]
			[FaultContract(typeof(ApplicationControllerException))]
			get;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Requests the start.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ApplicationControllerException))]
        void RequestStart( string processControllerName );

		/// <summary>
		/// Requests the stop.
		/// </summary>
		/// <param name="name">Name of the process controller.</param>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void RequestStop(string name);

		/// <summary>
		/// Gets the display name.
		/// </summary>
		/// <param name="measurementSystemName">Name of the measurement system.</param>
		/// <returns></returns>
		[OperationContract]
		[FaultContract(typeof(ApplicationControllerException))]
		string GetDisplayName(string measurementSystemName);

		/// <summary>
		/// Gets a value indicating whether this instance is running.
		/// </summary>
		/// <params name="name">The name of the process controller.</params>
		/// <value>
		/// 	<c>true</c> if this instance is running; otherwise, <c>false</c>.
		/// </value>
		[OperationContract(Name = "GetIsSystemRunning")]
		[FaultContract(typeof(ApplicationControllerException))]
        bool GetIsRunning(string name);

		 /// <summary>
		/// Gets the state.
		/// </summary>
		/// <returns></returns>
		[OperationContract]
		[FaultContract(typeof(ApplicationControllerException))]
		string GetState(string processControllerName);

		/// <summary>
		/// Gets the product info.
		/// </summary>
		/// <returns></returns>
	    [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        IProductDescription GetProductInfo( string processControllerName );

		/// <summary>
		/// Gets the available products.
		/// </summary>
		/// <param name="measurementSystemName">Name of the measurement system.</param>
		/// <returns></returns>
		[OperationContract]
		[FaultContract(typeof(ApplicationControllerException))]
		IProductDescription[] GetAvailableProducts(string measurementSystemName);

		/// <summary>
		/// Changes the product for the specified process controller.
		/// </summary>
		/// <param name="name">The process controller name.</param>
		/// <param name="productInfo">The product info.</param>
		[OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
		void RequestProductChange(string name, IProductDescription productInfo);

		/// <summary>
		/// Indicates if a sample measurement can be performed.
		/// </summary>
		/// <param name="processControllerName">Name of the process controller.</param>
		/// <param name="measurementUnitName">Name of the measurement unit.</param>
		/// <returns></returns>
		[OperationContract]
		[FaultContract(typeof(ApplicationControllerException))]
		bool CanExecuteSampleMeasurement(string processControllerName, string measurementUnitName);

		/// <summary>
		/// Executes the sample measurement.
		/// </summary>
		/// <param name="processControllerName">Name of the process controller.</param>
		/// <param name="measurementUnitName">Name of the measurement unit.</param>
		[OperationContract]
		[FaultContract(typeof(ApplicationControllerException))]
		List<IResult> ExecuteSampleMeasurement(string processControllerName, string measurementUnitName);

		/// <summary>
		/// Alignment calibration state of a process controller; null when it has none.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ApplicationControllerException))]
		CALREFEN.Data.AlignmentCalibrationInfo GetAlignmentCalibrationInfo(string processControllerName, string measurementUnitName);

		/// <summary>
		/// Runs the alignment calibration of a process controller.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ApplicationControllerException))]
		void ExecuteAlignmentCalibration(string processControllerName);
		#endregion

		#region Events

		/// <summary>
		/// Occurs when the process controller start stop state has changed.
		/// </summary>
		event ProcessControllerStartStopEventHandler IsRunningChanged;

		/// <summary>
		/// Occurs when the process controller state has changed.
		/// </summary>
		event ProcessControllerStateChangedEventHandler StateChanged;

		/// <summary>
		/// Occurs when the product has changed.
		/// </summary>
		event ProductChangedEventHandler ProductChanged;

		/// <summary>
		/// Occurs when the product's view has changed.
		/// </summary>
		event ProductViewChangeEventHandler ProductViewChanged;
		#endregion
	}
}
