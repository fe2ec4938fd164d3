/*
 * Receives a licensing service's diagnostic messages at four severity levels.
 */
namespace CALREFEN.Licensing
{
    public interface ILicensingServiceLogger
    {
        void LogError(string message);
        void LogWarning(string message);
        void LogInformation(string message);
        void LogDebug(string message);
    }
}
