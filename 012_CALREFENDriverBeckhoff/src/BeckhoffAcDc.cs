using CALREFEN.Babel;

namespace CALREFEN.Driver.Beckhoff
{
    /// <summary>
    /// AC or DC Mode
    /// </summary>
    public enum BeckhoffAcDc
    {
        /// <summary>
        /// DC Mode
        /// </summary>
        [LocalizedDescription("DC")]
        DC = 0,

        /// <summary>
        /// AC Mode
        /// </summary>
        [LocalizedDescription("AC")]
        AC = 1,
    }
}
