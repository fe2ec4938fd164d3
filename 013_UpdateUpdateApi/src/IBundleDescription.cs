/*
 * Adds system version, reboot flag and minimum version to item and device identity.
 */
namespace Update.UpdateApi
{
    public interface IBundleDescription : IUpdateItemDescription, IDeviceDescription
    {
        VersionInfo SystemVersion { get; }

        bool Reboot { get; }

        int MinimumVersion { get; }
    }
}
