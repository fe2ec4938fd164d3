namespace CALREFEN.Licensing
{
    /// <summary>
    /// Interface of the licensing service.
    /// </summary>
    interface ILicensingService
    {
        /// <summary>
        /// Checks whether a given feature is licensed.
        /// </summary>
        bool IsLicensed(LicenseFeature feature);
    }
}
