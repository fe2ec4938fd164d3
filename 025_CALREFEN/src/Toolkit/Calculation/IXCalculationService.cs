namespace CALREFEN.Toolkit.Calculation
{
	using System;
	using System.ServiceModel;

	using CALREFEN.Common.Reflection;

	using CALREFEN.Math.Calculation;
	using CALREFEN.Toolkit.Product;

	/// <summary>
	/// Defines a calculation service client.
	/// </summary>
	[ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IXCalculationServiceCallback))]
	[ServiceKnownType("GetKnownTypes", typeof(ReflectionCache))]
	public interface IXCalculationService
	{
		/// <summary>
		/// Gets the calculation service name.
		/// </summary>
		/// <returns>The id.</returns>
		[OperationContract]
		[FaultContract(typeof (ApplicationControllerException))]
		Guid GetId();

		/// <summary>
		/// Gets the calculation service name.
		/// </summary>
		/// <returns>The name.</returns>
		[OperationContract]
		[FaultContract( typeof(ApplicationControllerException))]
		String GetName();

		/// <summary>
		/// Gets the calculation service tags.
		/// </summary>
		/// <returns>The tags.</returns>
		[OperationContract]
		[FaultContract(typeof(ApplicationControllerException))]
		string GetTags();

		/// <summary>
		/// Gets the current usage informations of this calculation service.
		/// </summary>
		/// <returns>The usage info.</returns>
		[OperationContract]
		[FaultContract( typeof(ApplicationControllerException))]
		XCalculationServicePerClientUsageInfo[] GetCurrentUsageInfo();

		/// <summary>
		/// Registers a new client at this service.
		/// </summary>
		/// <param name="clientName">The name of the client.</param>
		/// <param name="product"></param>
		/// <param name="calculationsMayCalculateResultFromInvalidInput">if set to <c>true</c> [calculations may calculate result from invalid input].</param>
		/// <returns>The client id.</returns>
		[OperationContract]
		[FaultContract( typeof(ApplicationControllerException))]
		Guid AddClient(String clientName, IProductDefinition product, bool calculationsMayCalculateResultFromInvalidInput);

		/// <summary>
		/// Removes a specific client from this service.
		/// </summary>
		/// <param name="clientId">The id of the client.</param>
		[OperationContract]
		[FaultContract( typeof(ApplicationControllerException))]
		void RemoveClient(Guid clientId);

		/// <summary>
		/// Gets the calculation capabilities for a client.
		/// </summary>
		/// <param name="clientId">The id of the client.</param>
		/// <returns>The capabilities.</returns>
		[OperationContract]
		[FaultContract( typeof(ApplicationControllerException))]
		XCalculationServiceProductCalculationCapabilities GetCapabilities(Guid clientId);

		/// <summary>
		/// Performs a calculation.
		/// </summary>
		/// <param name="clientId">The id of the requesting client.</param>
		/// <param name="requestId">The request id clients can use to distinguish async results.</param>
		/// <param name="calculationIndex">The calculation index.</param>
		/// <param name="inputs">The inputs.</param>
		/// <param name="calculateWithReset">if set to <c>true</c> [calculate with reset].</param>
		[OperationContract]
		[FaultContract( typeof(ApplicationControllerException))]
		void Calculate(Guid clientId, long requestId, int calculationIndex, ResultCollection inputs, bool calculateWithReset);
	}
}
