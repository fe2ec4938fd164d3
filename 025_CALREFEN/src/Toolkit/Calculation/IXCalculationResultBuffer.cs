namespace CALREFEN.Toolkit.Calculation
{
	using System;
	using System.Collections.Generic;

	using CALREFEN.Math.Calculation;

	using CALREFEN.Toolkit.Interface;
	using CALREFEN.Toolkit.Process.Service;

	/// <summary>
	/// Defines an interface of a calculation input result buffer.
	/// </summary>
	public interface IXCalculationResultBuffer
	{
		#region Methods

		/// <summary>
		/// Called when evaluated results are available.
		/// </summary>
		/// <param name="results">The results.</param>
		void OnEvaluatedResultsAvailable(IList<IResult> results);

		/// <summary>
		/// Gets the requested historic results. If a result is not available <see cref="IResult.Status"/> is <see cref="RequestStatus.Unknown"/>
		/// </summary>
		/// <param name="processControllerName">Name of the process controller.</param>
		/// <param name="groupInfo">The group information.</param>
		/// <param name="requiredHistoricInputs">The required historic inputs.</param>
		/// <returns></returns>
		Dictionary<InputResultDefinition, IResult> GetHistoricResults(String processControllerName, GroupInfoBase groupInfo, List<InputResultDefinition> requiredHistoricInputs);

		#endregion
	}
}
