using CALREFEN.Babel;

namespace CALREFEN.Common.Data
{
    /// <summary>
    /// Time base
    /// </summary>
    public enum TimeBase
    {
        /// <summary>
        /// Local
        /// </summary>
        [LocalizedDescription("TimeBase.Local")]
        Local,

        /// <summary>
        /// UTC
        /// </summary>
        [LocalizedDescription("TimeBase.Utc")]
        Utc
    }
}
