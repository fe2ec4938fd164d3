namespace CALREFEN.Interface
{
    public enum DiagnosticCaseState
    {
        NotRun,
        Running,
        Failed,
        Aborted,
        Completed,
        // Names callers use for a case that completed without failure.
        Passed = Completed,
        /// <summary>
        /// Aliases share the value of Completed, so ToString on that value may print any of these
        /// names.
        /// </summary>
        Succeeded = Completed,
        Pending = NotRun,
        Ok = Completed,
        Info = Completed
    }
}
