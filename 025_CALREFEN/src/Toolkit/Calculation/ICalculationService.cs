namespace CALREFEN.Toolkit.Calculation
{
	using CALREFEN.Math.Calculation;
	using CALREFEN.Toolkit.Interface;

	/// <summary>
	/// Handlers receive the calculation together with its input and output collections directly,
	/// rather than through an EventArgs object.
	/// </summary>
	public delegate void CalculationCalculatedEventHandler(object sender, ICalculation calculation, ResultCollection inputs, ResultCollection outputs);

	/// <summary>
	/// Calculate returns its results to the caller. StartCalculate returns nothing, so its results
	/// can reach callers only through the events. Inside this namespace, ResultAvailable resolves
	/// to CALREFEN.Toolkit.Calculation.ResultAvailableEventHandler, not the Toolkit one of the same
	/// name.
	/// </summary>
	public interface ICalculationService
	{
		/// <summary>
		/// Initializes this instance.
		/// </summary>
		void Init();

		/// <summary>
		/// Deinitializes this instance.
		/// </summary>
		void DeInit();

		/// <summary>
		/// Calculates the specified input.
		/// </summary>
		/// <param name="input">The input.</param>
		/// <returns></returns>
		ResultCollection Calculate(IResult input);

		/// <summary>
		/// Calculates the specified input.
		/// </summary>
		/// <param name="input">The input.</param>
		/// <returns></returns>
		ResultCollection Calculate(ResultCollection input);

		/// <summary>
		/// Resets the specified identifier.
		/// </summary>
		/// <param name="identifier">The identifier.</param>
		/// <returns></returns>
		ResultCollection Reset(ulong identifier);

		/// <summary>
		/// News the group started.
		/// </summary>
		/// <param name="groupInfo">The group info.</param>
		/// <param name="identifier">The identifier.</param>
		/// <returns></returns>
		ResultCollection NewGroupStarted(GroupInfoBase groupInfo, ulong identifier);

		/// <summary>
		/// Starts the calculate.
		/// </summary>
		/// <param name="input">The input.</param>
		void StartCalculate(IResult input);

		/// <summary>
		/// Starts the calculate.
		/// </summary>
		/// <param name="input">The input.</param>
		void StartCalculate(ResultCollection input);

		/// <summary>
		/// Occurs when [result available].
		/// </summary>
		event ResultAvailableEventHandler ResultAvailable;

		/// <summary>
		/// Occurs when [calculation calculated].
		/// </summary>
		event CalculationCalculatedEventHandler CalculationCalculated;
	}
}
