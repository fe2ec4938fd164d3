using System.Diagnostics.CodeAnalysis;

namespace CALREFEN.GalmeDor.Helpers;

/// <summary>
/// Files can be opened or saved, stores can be opened or saved, and applications come from configuration files.
/// </summary>
public enum ConfigurationType
{
    /// <summary>
    /// Type has not been determined yet.
    /// </summary>
    Unknown,
    /// <summary>
    /// Running CALREFEN Management Console application.
    /// </summary>
    // ReSharper disable once InconsistentNaming
    Application,
    /// <summary>
    /// Specific configuration file.
    /// </summary>
    File,
    /// <summary>
    /// OMC store.
    /// </summary>
    Store,
}
