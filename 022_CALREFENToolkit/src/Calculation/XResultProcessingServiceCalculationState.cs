namespace CALREFEN.Toolkit.Calculation
{
    /// <summary>
    /// Calculation states, declared from waiting for inputs through dispatch and calculating to
    /// Finished, Failed and Obsolete.
    /// </summary>
    public enum XResultProcessingServiceCalculationState
    {
        WaitingForInputsOrReset,
        WaitingForDispatch,
        Calculating,
        Finished, 
        Failed,
        Obsolete
    }
}
