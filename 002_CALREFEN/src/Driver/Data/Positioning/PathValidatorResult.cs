namespace CALREFEN.Driver.Data.Positioning
{
    /// <summary>
    /// Result container of PathValidator Class
    /// </summary>
    public class PathValidatorResult
    {
        /// <summary>
        /// The -1 indices mean that no move, action position or axis position was found at fault.
        /// </summary>
        public string ErrorText = string.Empty;
        public int ErrorMove = -1;
        public int ErrorActionPos = -1;
        public int ErrorAxisPos = -1;
        public Path ErrorPath;
    }
}
