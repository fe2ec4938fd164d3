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

		// Other names callers use for the members above.
		Undefined = Unknown,
		NotSet = Unknown,
		Pass = Passed,
		PASSED = Passed,
		Result_Passed = Passed,
		Success = Passed,
		OK = Passed,
		Ok = Passed,
		OKButOutOfTolerance = Warning,
		Inaccurate = Warning,
		Fail = Failed,
		FAILED = Failed,
		Failure = Failed,
		Result_Failed = Failed,
		Error = Failed,
		FatalError = Failed,
		Mangel = Failed,
		NotRun = Incomplete,
		NotPerformed = Incomplete,
		Canceled = Incomplete,
		Aborted = Incomplete,
		SystemAborted = Incomplete,
		InvalidByFormat = Invalid,
		InvalidByPolicy = Invalid
	}
}
