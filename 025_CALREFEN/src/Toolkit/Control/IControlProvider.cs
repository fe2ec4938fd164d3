namespace CALREFEN.Toolkit.Control
{
	using System.ServiceModel;

	using CALREFEN.Common;
	using CALREFEN.Common.Reflection;

	/// <summary>
	/// Defines a view interface 
	/// for process controllers.
	/// </summary>
	[ServiceContract]
	[ServiceKnownType("GetKnownTypes", typeof(ReflectionCache))]
	public interface IControlProvider : IMeasurementSystemControlProvider, IInputRequestProvider
	{
		#region Properties

		/// <summary>
		/// Gets the name.
		/// </summary>
		/// <value>
		/// The name.
		/// </value>
		string Name
		{
			// An OperationContract on the getter exposes the property over WCF as a get operation;
			// without it, clients cannot read it.
			[OperationContract]
			[FaultContract(typeof(ApplicationControllerException))]
			get;
		}

		/// <summary>
		/// Gets the display name.
		/// </summary>
		/// <value>
		/// The display name.
		/// </value>
		string DisplayName
		{
			// Same as Name: the attributed getter is what makes DisplayName callable over WCF.
			[OperationContract]
			[FaultContract(typeof(ApplicationControllerException))]
			get;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Gets a value indicating whether this instance is started.
		/// </summary>
		/// <returns>
		/// 	<c>true</c> if this instance is started; otherwise, <c>false</c>.
		/// </returns>
		[OperationContract( Name = "GetIsRunning")]
		bool GetIsRunning();

		#endregion
	}
}
