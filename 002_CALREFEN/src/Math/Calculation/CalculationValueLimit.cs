namespace CALREFEN.Math.Calculation
{
	/// <summary>
	/// A base class for calculation value limits
	/// </summary>
	/// <typeparam name="TValue">The underlying value base type</typeparam>
	public abstract class CalculationValueLimit<TValue> : IValueLimit<TValue>
	{
		/// <summary>
		/// Create a new <see cref="IResult{TValue}"/> instance
		/// Use a value.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public abstract IResult<TValue> CreateResult(TValue value);

		/// <summary>
		/// The thresholds are stored exactly as given; nothing checks how they relate to the
		/// nominal value or to each other.
		/// </summary>
		protected CalculationValueLimit(CalculationType type, TValue nominalValue, TValue warningThreshold, TValue errorThreshold)
		{
			ResultType = type;
			NominalValue = nominalValue;
			WarningThreshold = warningThreshold;
			ErrorThreshold = errorThreshold;
		}

		/// <summary>
		/// The resulttype for the value with limit
		/// </summary>
		public CalculationType ResultType { get; private set; }

		/// <summary>
		/// Gets the nominal value to check the values for
		/// </summary>
		public TValue NominalValue { get; private set; }

		/// <summary>
		/// Gets the warniing tolerance for the value
		/// </summary>
		public TValue WarningThreshold { get; private set; }

		/// <summary>
		/// Gets the error tolerance for the value
		/// </summary>
		public TValue ErrorThreshold { get; private set; }
	}
}
