namespace EvraFen.QualityData
{
	/// <summary>
	/// Result of a test or a record; NominalValueMissing means no nominal value was given to
	/// compare against.
	/// </summary>
	public enum TestStatus
	{
		Unknown,
		NominalValueMissing,
		Passed,
		Warning,
		Failed,
		Incomplete,
		Info,
		Tracking
	}
}
