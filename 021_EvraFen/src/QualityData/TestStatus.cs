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
		Tracking,

		/// <summary>The record could not be evaluated (bad format or refused by policy).</summary>
		Invalid,

		/// <summary>The test was left out on purpose; it counts as no error.</summary>
		Skipped,
	}
}
