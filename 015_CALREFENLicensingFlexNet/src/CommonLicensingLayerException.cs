using System;

namespace CALREFEN.Licensing.FlexNet;

/// <summary>
/// An exception thrown if the native interface to access FlexNet returns
/// an error code instead.
/// </summary>
public class CommonLicensingLayerException : Exception
{
    /// <summary>
    /// Constructs a new CommonLicensingLayerException with the specified message and error code.
    /// </summary>
    /// <param name="message">The exception message.</param>
    /// <param name="errorCode">The status code returned from the native method call.</param>
    public CommonLicensingLayerException(string message, int errorCode)
        : base($"{message} (Error code: {errorCode})")
    {
        // The code is kept apart from the message so callers can branch on it without parsing
        // text; the message reads, for example, "msg (Error code: 5)".
        ErrorCode = errorCode;
    }

    /// <summary>
    /// The status code returned from the native method call.
    /// </summary>
    public int ErrorCode { get; }
}
