namespace EvraFen.QualityData
{
	/// <summary>
	/// How a measured value is checked against its nominal limits; Abs variants compare absolute
	/// values.
	/// </summary>
	public enum ComparisonOperator
	{
		NotSpecified,
		Equal,
		Less,
		LessAbs,
		LessOrEqual,
		LessOrEqualAbs,
		Greater,
		GreaterAbs,
		GreaterOrEqual,
		GreaterOrEqualAbs,
		Range,
		String,
		MultipleString,
		Cert,
		Info,
		Tracking
	}
}
