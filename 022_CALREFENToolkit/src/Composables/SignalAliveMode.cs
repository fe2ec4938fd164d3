/*
 * Signal-alive modes with localized descriptions; three distinct values plus one alias name.
 */
namespace CALREFEN.Toolkit.Composables
{
    using CALREFEN.Babel;
    
    public enum SignalAliveMode
    {
        [LocalizedDescription("SignalAliveMode_Mirror")]
        Mirror,
        /// <summary>
        /// Shares Mirror's value, so the two names compare equal and carry no separate description.
        /// </summary>
        MirrorSame = Mirror,
        [LocalizedDescription("SignalAliveMode_MirrorInverse")]
        MirrorInverse,
        [LocalizedDescription("SignalAliveMode_Toggle")]
        Toggle
    }
}
