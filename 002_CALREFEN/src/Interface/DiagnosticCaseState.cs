namespace CALREFEN.Interface
{
    public enum DiagnosticCaseState
    {
        NotRun,
        Running,
        Failed,
        Aborted,
        Completed
    }
}
