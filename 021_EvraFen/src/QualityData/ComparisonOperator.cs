/*
 * Kinds of check a test result is compared by: plain and absolute bounds, range, string,
 * certificate, info and tracking. The alias members below reuse the values of the main members, so
 * parsing either name yields the same value, while ToString on such a value may return any of its
 * names.
 */
namespace EvraFen.QualityData
{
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
		Tracking,

		// Other names callers use for the members above.
		None = NotSpecified,
		/// <summary>
		/// This alias maps to Equal, not to NotSpecified as None and Unknown do.
		/// </summary>
		Undefined = Equal,
		Unknown = NotSpecified,
		EqualTo = Equal,
		IsEqualTo = Equal,
		EqualToNominal = Equal,
		LessThan = Less,
		LessEqual = LessOrEqual,
		LessThanOrEqual = LessOrEqual,
		LessThanOrEqualTo = LessOrEqual,
		SmallerThanOrEqualTo = LessOrEqual,
		Maximum = LessOrEqual,
		AbsLessEqual = LessOrEqualAbs,
		AbsLessOrEqual = LessOrEqualAbs,
		AbsoluteMaximum = LessOrEqualAbs,
		AbsoluteMinimum = GreaterOrEqualAbs,
		GreaterThan = Greater,
		GreaterEqual = GreaterOrEqual,
		GreaterOreEqual = GreaterOrEqual,
		GreaterThanOrEqualTo = GreaterOrEqual,
		GreaterThanOrEqualToNominal = GreaterOrEqual,
		InRange = Range,
		DoubleSide = Range,
		NominalError = Range,
		TextResults = String,
		StringEquals = String,
		StringEqualNominal = String,
		OfflineResult = String,
		RetrievalOperation = String,
		SboMessageOkAndFailed = MultipleString,
		SboMessageAlwaysPass = Info
	}
}
