using System.Diagnostics.CodeAnalysis;

namespace CALREFEN.GalmeDor.Helpers;

/// <summary>
/// Determines the reason that the configuration has been reloaded.
/// </summary>
public enum ReloadConfigReason
{
    /// <summary>
    /// No reason given.
    /// </summary>
    None,
    /// <summary>
    /// Open menu button.
    /// </summary>
    OpenCommon,
    /// <summary>
    /// Open OMC Store.
    /// </summary>
    Open,
    /// <summary>
    /// New OMC Store.
    /// </summary>
    New,
    /// <summary>
    /// Close.
    /// </summary>
    Shutdown,
}
