/*
 * States whether a scan is valid, invalid or of unknown validity.
 */
namespace CALREFEN.Common.Data
{
    public enum ScanValidity {
        Valid,
        Invalid,
        Unknown
    }
}
