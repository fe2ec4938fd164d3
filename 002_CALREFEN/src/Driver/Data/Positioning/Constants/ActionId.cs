namespace CALREFEN.Driver.Data.Positioning.Constants
{
    using System;

    /// <summary>
    ///     List of pre-defined action Ids which are used internally
    /// </summary>
    [Serializable]
    [Flags]
    public enum ActionId
    {
        /// <summary>
        ///     Wait till a measurement is complete
        /// </summary>
        AwaitSpectrum = 1 << 0,

        /// <summary>
        ///     Change digital out
        /// </summary>
        SetDigitalOut = 1 << 1,

        /// <summary>
        ///     Waits for the given number of milliseconds
        /// </summary>
        WaitForSomeMilliseconds = 1 << 2,

        /// <summary>
        ///     Waits for some digital-In on the positioning service device
        /// </summary>
        WaitForDigitalIn = 1 << 3
    }
}
