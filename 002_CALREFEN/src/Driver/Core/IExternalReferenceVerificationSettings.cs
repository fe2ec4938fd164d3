/*
 * Two integer settings for verifying the external reference, with the refresh limit in seconds.
 */
namespace CALREFEN.Driver.Core
{
    public interface IExternalReferenceVerificationSettings
    {
        int MaxRefreshTimeInSecondsForExternalReference { get; set; }

        int DefermentPeriodForExternalReference { get; set; }
    }
}
