namespace CALREFEN.Toolkit
{
    /// <summary>
    /// Diagnostic case execution state.
    /// </summary>
    public enum DiagnosticCaseState
    {
        /// <summary>
        /// Defines, that diagnostic case was never executed.
        /// </summary>
        NotRun,
        /// <summary>
        /// Defines, that diagnostic case is executed right now
        /// </summary>
        Running,
        /// <summary>
        /// Defines, that diagnostic complete failed.
        /// </summary>
        Failed,
        /// <summary>
        /// Defines, that diagnostic was aborted.
        /// </summary>
        Aborted,
        /// <summary>
        /// Defines, that diagnostic complete passed.
        /// </summary>
        Completed
    }
}
