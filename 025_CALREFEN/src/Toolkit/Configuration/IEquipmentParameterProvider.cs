namespace CALREFEN.Toolkit.Configuration
{
	using System.Collections.Generic;
	using System.ServiceModel;

	using CALREFEN.Toolkit.Process;
	using CALREFEN.Toolkit.Process.Referencing;

	/// <summary>
	/// Defines a view for the equipment parameters.
	/// </summary>
	[ServiceContract]
	public interface IEquipmentParameterProvider
	{
		#region Methods

		/// <summary>
		/// Gets the current equipment configuration.
		/// </summary>
		/// <returns> Retrieved equipment configuration.</returns>
		[OperationContract]
		[FaultContract(typeof(ApplicationControllerException))]
		SystemEquipmentParameter GetSystemEquipmentParameter();

		/// <summary>
		/// Sets the device configuration.
		/// </summary>
		/// <param name="systemEquipmentParameter"> The device configuration.</param>
		[OperationContract]
		[FaultContract(typeof(System.AggregateException))]
		void SetSystemEquipmentParameter(SystemEquipmentParameter systemEquipmentParameter);

		/// <summary>
		/// Initializes the device.
		/// </summary>
		/// <param name="processControllerName">Name of the process controller.</param>
		/// <param name="deviceName">Name of the device.</param>
		[OperationContract]
		[FaultContract(typeof(ApplicationControllerException))]
		void InitializeDevice(string processControllerName, string deviceName);

		/// <summary>
		/// De initializes the device.
		/// </summary>
		/// <param name="processControllerName">Name of the process controller.</param>
		/// <param name="deviceName">Name of the device.</param>
		/// <param name="mayTurnOffLamp">Indicates whether the lamp may be turned off.</param>
		[OperationContract]
		[FaultContract(typeof(ApplicationControllerException))]
		void DeinitializeDevice(string processControllerName, string deviceName, bool mayTurnOffLamp);

		/// <summary>
		/// Changes the device profile.
		/// </summary>
		/// <param name="processControllerName">Name of the process controller.</param>
		/// <param name="deviceName">Name of the device.</param>
		/// <param name="profileName">Name of the profile.</param>
		[OperationContract]
		[FaultContract(typeof(ApplicationControllerException))]
		void ChangeDeviceProfile(string processControllerName, string deviceName, string profileName);

		/// <summary>
		/// Indicates, whether a reference measurement is supported.
		/// </summary>
		/// <param name="processControllerName">Name of the process controller.</param>
		/// <param name="measurementUnitName">Name of the measurement unit.</param>
		/// <param name="referenceMeasurementType">Type of the reference measurement.</param>
		/// <returns>
		///   <c>true</c> if reference measurement is supported; otherwise, <c>false</c>.
		/// </returns>
		[OperationContract]
		[FaultContract(typeof(ApplicationControllerException))]
		bool SupportsAutomaticReferenceMeasurement(string processControllerName, string measurementUnitName,
												   ReferenceMeasurementType referenceMeasurementType);

		/// <summary>
		/// Gets the supported reference measurement types.
		/// </summary>
		/// <param name="processControllerName">Name of the process controller.</param>
		/// <param name="measurementUnitNames">The measurement unit names.</param>
		/// <returns></returns>
		[OperationContract]
		[FaultContract(typeof(ApplicationControllerException))]
		IEnumerable<ReferenceMeasurementTypeInfo> GetSupportedReferenceMeasurementTypes(string processControllerName, string[] measurementUnitNames);

		/// <summary>
		/// Determines whether lamp hours can be reset.
		/// </summary>
		/// <param name="processControllerName">Name of the process controller.</param>
		/// <param name="measurementUnitName">Name of the measurement unit.</param>
		/// <param name="lampId">The lamp id.</param>
		/// <returns><c>true</c> if lamp hours can be reset; otherwise <c>false</c>.</returns>
		[OperationContract]
		[FaultContract(typeof(ApplicationControllerException))]
		bool CanResetLampHours(string processControllerName, string measurementUnitName, System.Guid lampId);

		/// <summary>
		/// Resets the lamp hours.
		/// </summary>
		/// <param name="processControllerName">Name of the process controller.</param>
		/// <param name="measurementUnitName">Name of the measurement unit.</param>
		/// <param name="lampId">The lamp id.</param>
		[OperationContract]
		[FaultContract(typeof(ApplicationControllerException))]
		void ResetLampHours(string processControllerName, string measurementUnitName, System.Guid lampId);	
		#endregion
	}
}
