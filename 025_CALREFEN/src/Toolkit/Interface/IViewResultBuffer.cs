using CALREFEN.Common.Reflection;
using System;
using System.ServiceModel;

namespace CALREFEN.Toolkit.Interface
{
	/// <summary>
	/// Provides methods to control a view result buffer.
	/// </summary>
	[ServiceContract]
	[ServiceKnownType("GetKnownTypes", typeof(ReflectionCache))]
	public interface IViewResultBuffer
	{
		/// <summary>
		/// Gets the <see cref="IGroupID"/> of the <see cref="ViewResult"/> result
		/// that was added to the buffer most recently.
		/// </summary>
		/// <param name="productID">The unique identifier of the searched product.</param>
		/// <returns>The unique identifier of the requested group.</returns>
		[FaultContract(typeof(ApplicationControllerException))]
		[OperationContract]
		IGroupID GetCurrentGroupID(Guid productID);

		/// <summary>
		/// Gets the information about a specific group.
		/// </summary>
		/// <param name="groupID">The unique identifier of the requested group.</param>
		/// <returns>The group information object.</returns>
		[FaultContract(typeof(ApplicationControllerException))]
		[OperationContract]
		GroupInfoBase GetGroupInfo(IGroupID groupID);

		/// <summary>
		/// Registers a new <see cref="ViewInfo"/> object to define the view result type
		/// that is used to calculate and buffer the results.
		/// </summary>
		/// <param name="viewInfo">The view info object that defines the result view type.</param>
		/// <param name="productID">The unique identifier of the product.</param>
		/// <returns>The unique identifier of the newly created view ID that has to be used to retrieve the results from the buffer.</returns>
		[FaultContract(typeof(ApplicationControllerException))]
		[OperationContract]
		Guid RegisterViewResult(ViewInfo viewInfo, Guid productID);

		/// <summary>
		/// Unregisters a previously registered view information.
		/// </summary>
		/// <param name="viewID">The unique identifier of the view ID that was returned by the <see cref="RegisterViewResult"/> method.</param>
		[FaultContract(typeof(ApplicationControllerException))]
		[OperationContract]
		void UnregisterViewResult(Guid viewID);

		/// <summary>
		/// Returns the <see cref="ViewResult"/> object that is associated with the supplied <paramref name="viewID"/>.
		/// </summary>
		/// <param name="viewID">The unique identifier of the view ID that was returned by the <see cref="RegisterViewResult"/> method.</param>
		/// <returns>The requested <see cref="ViewResult"/> object.</returns>
		[FaultContract(typeof(ApplicationControllerException))]
		[OperationContract(Name = "GetViewResult")]
		ViewResult GetViewResult(Guid viewID);

		/// <summary>
		/// Returns the <see cref="ViewResult"/> object that is associated with the supplied <paramref name="viewID"/>
		/// and belongs to the supplied <paramref name="groupID"/>.
		/// </summary>
		/// <param name="viewID">The unique identifier of the view ID that was returned by the <see cref="RegisterViewResult"/> method.</param>
		/// <param name="groupID">The unique identifier of the group ID that identifies the view result group.</param>
		/// <returns>The requested <see cref="ViewResult"/> object.</returns>
		[FaultContract(typeof(ApplicationControllerException))]
		[OperationContract(Name = "GetGroupViewResult")]
		ViewResult GetViewResult(Guid viewID, IGroupID groupID);

		/// <summary>
		/// Gets the <see cref="IGroupID"/> of the <see cref="ViewResult"/> result
		/// that was added to the buffer most recently.
		/// </summary>
		/// <param name="viewID">The unique identifier of the view ID that was returned by the <see cref="RegisterViewResult"/> method.</param>
		/// <returns>The unique identifier of the requested group.</returns>
		[FaultContract(typeof(ApplicationControllerException))]
		[OperationContract]
		IGroupID GetNewestGroupID(Guid viewID);

		/// <summary>
		/// Removes all results from the buffer.
		/// </summary>
		[FaultContract(typeof(ApplicationControllerException))]
		[OperationContract]
		void Clear();
	}
}
