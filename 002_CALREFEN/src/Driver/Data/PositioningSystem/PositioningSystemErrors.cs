/*
 * Maps a PositioningSystemError code to a fixed message text for display.
 */
namespace CALREFEN.Driver.Data.PositioningSystem
{
    public static class PositioningSystemErrors
    {
        /// <summary>
        /// Gets the message from error code.
        /// </summary>
        /// <param name="erroCode">The erro code.</param>
        /// <returns></returns>
        public static string GetMessageFromErrorCode(PositioningSystemError erroCode)
        {
            // Only referencing, software limit and unfinished move errors have their own text.
            // Every other enum value falls to the default message, which points the reader to the
            // exception message for details. Adding a text for a new code therefore needs its own
            // case here.
            switch (erroCode)
            {
                case PositioningSystemError.ReferencingError:
                    return "Error while referencing the axis. Check if the axis is ready for operation and the limit switches are ok.";
                case PositioningSystemError.SoftwareLimitError:
                    return "The target position is not inside the software limits.";
                case PositioningSystemError.MoveNotFinished:
                    return "Cannot start a move as long as current positioning task is not finished!";
                default:
                    return "An unknown error occured. Please check the exception message for details.";
            }
        }
    }
}
