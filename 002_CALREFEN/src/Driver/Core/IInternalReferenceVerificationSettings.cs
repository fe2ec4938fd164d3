/*
 * Settings for verifying the internal reference: a switched temperature-delta check in degrees, a
 * refresh limit in seconds, and a deferment period.
 */
namespace CALREFEN.Driver.Core
{
    public interface IInternalReferenceVerificationSettings
    {
        bool VerifyDeltaTemperature { get; set; }

        double DeltaTemperatureInGrad { get; set; }

        int MaxRefreshTimeInSecondsForInternalReference { get; set; }

        int DefermentPeriodForInternalReference { get; set; }
    }
}
