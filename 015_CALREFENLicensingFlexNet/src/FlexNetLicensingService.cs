using System;
using System.Globalization;

namespace CALREFEN.Licensing.FlexNet;

/// <summary>
/// A FlexNet specific implementation of the <see cref="ILicensingService"/> interface.
/// </summary>
public class FlexNetLicensingService : ILicensingService
{
    private const int SpoofErrorCode = -9001;
    private const long HashSeed = 33;
    private readonly ILicensingServiceLogger? _logger;
    private readonly object _lockObject = new ();

    /// <summary>
    /// Constructs a new <see cref="FlexNetLicensingService"/>, initialized with the specified logger
    /// implementation.
    /// </summary>
    /// <param name="logger">No-op by default, a logger is passed via dependency injection.</param>
    public FlexNetLicensingService(ILicensingServiceLogger? logger = null)
    {
        lock (_lockObject)
        {
            _logger = logger;
            _logger?.LogDebug("Creating FlexNetLicensingService.");
            // A fresh key each time means the expected answer cannot be fixed ahead of time.
            var key = Guid.NewGuid().ToString();
            var output = CommonLicensingLayer32API.Initialize(key);
            if (!output.Equals(
                    LocalHash(key).ToString(CultureInfo.InvariantCulture),
                    StringComparison.Ordinal))
            {
                throw new CommonLicensingLayerException("Suspected Spoof", SpoofErrorCode);
            }
        }
    }

    /// <inheritdoc />
    public bool IsLicensed(LicenseFeature feature)
    {
        // Any native error counts as unlicensed, not just a refused checkout. Other exceptions,
        // such as a missing DLL, still propagate. A true result leaves the feature checked out.
        try
        {
            CommonLicensingLayer32API.Consume(feature.Name, feature.Version);
            return true;
        }
        catch (CommonLicensingLayerException)
        {
            _logger?.LogDebug($"License feature \"{feature}\" not available.");
            return false;
        }
    }

    /// <summary>
    /// Polynomial hash over the UTF-16 chars: output = 33 * output + c. For "ab": 97, then 33 * 97
    /// + 98 = 3299. A 36-char GUID string overflows long, which wraps silently in the default
    /// unchecked context.
    /// </summary>
    private static long LocalHash(
        string key)
    {
        long output = 0;
        foreach (var c in key)
        {
            output = (HashSeed * output) + c;
        }

        return output;
    }
}
