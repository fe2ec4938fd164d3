namespace CALREFEN.Toolkit.Control
{
	using System.ServiceModel;

	using CALREFEN.Common;

	/// <summary>
	/// Defines a interface for input request providers.
	/// </summary>
	[ServiceContract]
	public interface IInputRequestProvider
	{
		#region Methods

		/// <summary>
		/// Gets all requests.
		/// </summary>
		/// <returns>Collection of all requests.</returns>
		[OperationContract( Name = "GetRequests")]
		[FaultContract(typeof(ApplicationControllerException))]
		InputRequestCollection GetRequests();

		/// <summary>
		/// Gets the requests.
		/// </summary>
		/// <param name="group">The group.</param>
		/// <returns>The requests.</returns>
		[OperationContract(Name = "GetGroupRequests")]
		[FaultContract(typeof(ApplicationControllerException))]
		InputRequestCollection GetRequests(string group);

		/// <summary>
		/// Responds to a request.
		/// </summary>
		/// <param name="response">The response.Response to the input request.</param>
		[OperationContract]
		[FaultContract(typeof(ApplicationControllerException))]
		void Respond(IInputResponse response);

		#endregion

		#region Events

		/// <summary>
		/// Occurs when requests have changed.
		/// </summary>
		event System.EventHandler RequestsChanged;

		#endregion
	}
}
