/*
 * Describes a device by SAPNumber string and integer SystemRevision.
 */
namespace Update.UpdateApi
{
    public interface IDeviceDescription
    {
        string SAPNumber { get; }

        int SystemRevision { get; }
    }
}
