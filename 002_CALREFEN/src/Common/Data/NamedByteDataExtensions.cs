namespace CALREFEN.Common.Data
{
    /// <summary>
    /// Extension methods for <see cref="NamedByteData"/>.
    /// </summary>
    public static class NamedByteDataExtensions
    {
        /// <summary>
        /// True when the data is not null and holds at least one byte; null-safe like <see cref="NamedByteData.HasData(NamedByteData)"/>.
        /// </summary>
        public static bool HasData(this NamedByteData nbd)
        {
            return NamedByteData.HasData(nbd);
        }
    }
}
