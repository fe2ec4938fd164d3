using System.Runtime.InteropServices;
using System.Text;

namespace CALREFEN.Licensing.FlexNet;

/// <summary>
/// C# Interface to call unmanaged code located in CommonLicensingLayer32.dll.
/// Uses P/Invoke to map C++ functions to strongly-type C# code.
/// </summary>
public static class CommonLicensingLayer32API
{
    /// <summary>
    /// Every export is Cdecl with ANSI strings. The calling convention must match the native
    /// exports, or the stack is corrupted on return.
    /// </summary>
    private const string LibraryName = "CommonLicensingLayer32.dll";
    private const CharSet DefaultCharSet = CharSet.Ansi;
    private const CallingConvention DefaultCallingConvention = CallingConvention.Cdecl;
    /// <summary>
    /// Every output buffer is allocated at this capacity, and no length is passed to the native
    /// side, so each string it writes has to fit within it.
    /// </summary>
    private const int StringBufferCapacity = 256;
    /// <summary>
    /// Status starts nonzero, so a native call that returns without writing status is treated as a
    /// failure, not as success.
    /// </summary>
    private const int DefaultStatusCode = 100;
    private const int StatusCodeOK = 0;

    private const string EntryPointRelease = "release";
    private const string EntryPointConsume = "consume";
    private const string EntryPointGetAvailableFeatureCount = "getAvailableFeatureCount";
    private const string EntryPointGetAvailableFeatureByIndex = "getAvailableFeatureByIndex";
    private const string EntryPointGetConsumedFeatureCount = "getConsumedFeatureCount";
    private const string EntryPointGetConsumedFeatureByIndex = "getConsumedFeatureByIndex";
    private const string EntryPointInitialize = "initialize";

    #region Extern Wrappers

    /// <summary>
    /// This export has no status or error parameter, so a native failure here cannot be reported to
    /// the caller.
    /// </summary>
    [DllImport(LibraryName,
        EntryPoint = EntryPointInitialize,
        CharSet = DefaultCharSet,
        CallingConvention = DefaultCallingConvention)]
    private static extern void InitializeInternal(
        [MarshalAs(UnmanagedType.LPStr)] string key,
        [MarshalAs(UnmanagedType.LPStr)] StringBuilder val);

    [DllImport(LibraryName,
        EntryPoint = EntryPointRelease,
        CharSet = DefaultCharSet,
        SetLastError = true,
        CallingConvention = DefaultCallingConvention)]
    private static extern void ReleaseInternal(
        string feature,
        [MarshalAs(UnmanagedType.LPStr)] StringBuilder error,
        ref int status);

    [DllImport(LibraryName,
        EntryPoint = EntryPointConsume,
        CharSet = DefaultCharSet,
        CallingConvention = DefaultCallingConvention)]
    private static extern void ConsumeInternal(
        string feature,
        string version,
        [MarshalAs(UnmanagedType.LPStr)] StringBuilder error,
        ref int status);

    [DllImport(LibraryName,
        EntryPoint = EntryPointGetAvailableFeatureCount,
        CharSet = DefaultCharSet,
        CallingConvention = DefaultCallingConvention)]
    private static extern void GetAvailableFeatureCountInternal(
        ref int count,
        [MarshalAs(UnmanagedType.LPStr)] StringBuilder error,
        ref int status);

    [DllImport(LibraryName,
        EntryPoint = EntryPointGetAvailableFeatureByIndex,
        CharSet = DefaultCharSet,
        CallingConvention = DefaultCallingConvention)]
    private static extern void GetAvailableFeatureByIndexInternal(
        int index,
        [MarshalAs(UnmanagedType.LPStr)] StringBuilder feature,
        [MarshalAs(UnmanagedType.LPStr)] StringBuilder version,
        [MarshalAs(UnmanagedType.LPStr)] StringBuilder error,
        ref int status);

    [DllImport(LibraryName,
        EntryPoint = EntryPointGetConsumedFeatureCount,
        CharSet = DefaultCharSet,
        CallingConvention = DefaultCallingConvention)]
    private static extern void GetConsumedFeatureCountInternal(
        ref int count,
        [MarshalAs(UnmanagedType.LPStr)] StringBuilder error,
        ref int status);

    [DllImport(LibraryName,
        EntryPoint = EntryPointGetConsumedFeatureByIndex,
        CharSet = DefaultCharSet,
        CallingConvention = DefaultCallingConvention)]
    private static extern void GetConsumedFeatureByIndexInternal(
        int index,
        [MarshalAs(UnmanagedType.LPStr)] StringBuilder feature,
        [MarshalAs(UnmanagedType.LPStr)] StringBuilder version,
        [MarshalAs(UnmanagedType.LPStr)] StringBuilder error,
        ref int status);

    #endregion

    /// <summary>
    /// A wrapper around the initialize call from CommonLicensingLayer32.dll
    /// </summary>
    /// <param name="key">The key (or any other string) to hash inside of the DLL.</param>
    /// <returns>The value the DLL computes from the input key.</returns>
    public static string Initialize(string key)
    {
        // The DLL writes its computed value into this buffer. The result is whatever it wrote, cut
        // off at the first terminator.
        var output = new StringBuilder(StringBufferCapacity);

        InitializeInternal(key, output);

        return output.ToString();
    }

    /// <summary>
    /// A wrapper around the getAvailableFeatureCount function
    /// from CommonLicensingLayer32.dll
    /// </summary>
    /// <returns>
    /// The number of currently available FlexNet features.
    /// </returns>
    /// <exception cref="CommonLicensingLayerException">
    /// Thrown when the native interface returns a status code itself indicating
    /// an error.
    /// </exception>
    public static int GetAvailableFeatureCount()
    {
        var error = new StringBuilder(StringBufferCapacity);
        var status = DefaultStatusCode;
        var count = 0;

        GetAvailableFeatureCountInternal(ref count, error, ref status);
        // The count is returned only after the status check; on failure its value is not used.
        ThrowIfFailed(status, error.ToString());
        return count;
    }

    /// <summary>
    /// A wrapper around getAvailableFeatureByIndex from CommonLicensingLayer32.dll
    /// </summary>
    /// <param name="index">
    /// The index of the feature to retrieve. Valid values include 0 up to the
    /// value returned by <see cref="GetAvailableFeatureCount()"/>.
    /// </param>
    /// <param name="featureName">Returns the FlexNet feature name.</param>
    /// <param name="featureVersion">Returns the FlexNet feature version.</param>
    /// <exception cref="CommonLicensingLayerException">
    /// Thrown when the native interface returns a status code itself indicating
    /// an error.
    /// </exception>
    public static void GetAvailableFeatureByIndex(int index, out string featureName, out string featureVersion)
    {
        var error = new StringBuilder(StringBufferCapacity);
        var status = DefaultStatusCode;
        var names = new StringBuilder(StringBufferCapacity);
        var version = new StringBuilder(StringBufferCapacity);

        // The name, version and error buffers are all filled by the one native call.
        GetAvailableFeatureByIndexInternal(index, names, version, error, ref status);
        // The out values are assigned only after a successful status, so on failure the exception
        // leaves nothing half-filled.
        ThrowIfFailed(status, error.ToString());

        featureName = names.ToString();
        featureVersion = version.ToString();
    }

    /// <summary>
    /// A wrapper around the consume function from CommonLicensingLayer32.dll
    /// </summary>
    /// <param name="featureName">The FlexNet feature to consume.</param>
    /// <param name="featureVersion">The FlexNet feature version to consume.</param>
    /// <exception cref="CommonLicensingLayerException">
    /// Thrown when the native interface returns a status code itself indicating
    /// an error.
    /// </exception>
    public static void Consume(string featureName, string featureVersion)
    {
        var error = new StringBuilder(StringBufferCapacity);
        var status = DefaultStatusCode;

        // On success the feature stays checked out until Release is called for it.
        ConsumeInternal(featureName, featureVersion, error, ref status);
        ThrowIfFailed(status, error.ToString());
    }

    /// <summary>
    /// A wrapper around the getConsumedFeatureCount function from CommonLicensingLayer32.dll
    /// </summary>
    /// <returns>
    /// The number of consumed FlexNet features.
    /// </returns>
    /// <exception cref="CommonLicensingLayerException">
    /// Thrown when the native interface returns a status code itself indicating
    /// an error.
    /// </exception>
    public static int GetConsumedFeatureCount()
    {
        var error = new StringBuilder(StringBufferCapacity);
        var status = DefaultStatusCode;
        var count = 0;

        GetConsumedFeatureCountInternal(ref count, error, ref status);
        ThrowIfFailed(status, error.ToString());
        return count;
    }

    /// <summary>
    /// A wrapper around the getConsumedFeatureByIndex from CommonLicensingLayer32.dll
    /// </summary>
    /// <param name="index">
    /// The index of the feature to retrieve. Valid values include 0 up to the
    /// value returned by <see cref="GetConsumedFeatureCount()"/>.
    /// </param>
    /// <param name="featureName">Returns the FlexNet feature name.</param>
    /// <param name="featureVersion">Returns the FlexNet feature version.</param>
    /// <exception cref="CommonLicensingLayerException">
    /// Thrown when the native interface returns a status code itself indicating
    /// an error.
    /// </exception>
    public static void GetConsumedFeatureByIndex(int index, out string featureName, out string featureVersion)
    {
        var error = new StringBuilder(StringBufferCapacity);
        var status = DefaultStatusCode;
        var names = new StringBuilder(StringBufferCapacity);
        var version = new StringBuilder(StringBufferCapacity);

        GetConsumedFeatureByIndexInternal(index, names, version, error, ref status);
        ThrowIfFailed(status, error.ToString());

        featureName = names.ToString();
        featureVersion = version.ToString();
    }

    /// <summary>
    /// Releases the license consumed for the specified feature.
    /// </summary>
    /// <param name="feature">The name of the FlexNet feature to release.</param>
    /// <exception cref="CommonLicensingLayerException">
    /// Thrown when the native interface returns a status code itself indicating
    /// an error.
    /// </exception>
    public static void Release(string feature)
    {
        var error = new StringBuilder(StringBufferCapacity);
        var status = DefaultStatusCode;

        // Release takes only the feature name, with no version, unlike Consume.
        ReleaseInternal(feature, error, ref status);
        ThrowIfFailed(status, error.ToString());
    }

    /// <summary>
    /// Any status other than zero, including negative values, counts as a failure. The exception
    /// message is the text the native side wrote into the error buffer.
    /// </summary>
    private static void ThrowIfFailed(int status, string error)
    {
        if (status != StatusCodeOK)
        {
            throw new CommonLicensingLayerException(error, status);
        }
    }
}
