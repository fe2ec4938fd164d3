/*
 * Contract for a source that says whether a feature is licensed.
 */
namespace CALREFEN.Licensing
{
    public interface ILicensingService
    {
        bool IsLicensed(LicenseFeature feature);
    }
}
