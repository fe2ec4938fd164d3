using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace CALREFEN.Toolkit.Product
{
	/// <summary>
	/// Provides methods to manage the available view templates.
	/// </summary>
	[ServiceContract]
	public interface IViewTemplateProvider
	{
		/// <summary>
		/// Gets all available view templates.
		/// </summary>
		/// <returns>The list of view templates.</returns>
		[FaultContract(typeof(ApplicationControllerException))]
		[OperationContract]
		List<ViewTemplate> GetAvailableViewTemplates();

		/// <summary>
		/// Adds a new view template.
		/// </summary>
		/// <param name="viewTemplate">The view template to add.</param>
		[FaultContract(typeof(ApplicationControllerException))]
		[OperationContract]
		void AddViewTemplate(ViewTemplate viewTemplate);

		/// <summary>
		/// Updates an existing view template.
		/// </summary>
		/// <param name="viewTemplate">The view template to update.</param>
		[FaultContract(typeof(ApplicationControllerException))]
		[OperationContract]
		void UpdateViewTemplate(ViewTemplate viewTemplate);

		/// <summary>
		/// Removes the view template with the supplied id.
		/// </summary>
		/// <param name="viewTemplateId">The unique identifier of the view template.</param>
		[FaultContract(typeof(ApplicationControllerException))]
		[OperationContract]
		void RemoveViewTemplate(Guid viewTemplateId);
	}
}
