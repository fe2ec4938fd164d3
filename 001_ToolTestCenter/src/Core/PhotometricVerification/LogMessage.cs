/*
 * Callback taking a log message and an optional context string.
 */
namespace Tool.TestCenter.Core.PhotometricVerification
{
    public delegate void LogMessage(string message, string context = null);
}
