/*
 * Describes where a configuration comes from: a file path, application info or a composable
 * configuration store, selected by ConfigurationType. It also carries culture, SMC, service-mode
 * and change flags. Setting ConfigurationType clears whichever sources do not match the new type.
 */
namespace CALREFEN.GalmeDor.Helpers;

using CALREFEN.Composables.Data;
using CALREFEN.Toolkit.Storage;

public class ConfigurationInfo
{
    private ConfigurationType _configurationType;
    
    public string FilePath { get; set; }
    public ApplicationInfo ApplicationInfo { get; set; }
    public ComposableConfigurationStore ComposableConfigurationStore { get; set; }
    public string CultureInfo { get; set; }
        
    public ConfigurationType ConfigurationType
    {
        get => _configurationType;
        // After assignment, only the source that matches the new type is kept. For example,
        // switching to Store sets FilePath to empty and ApplicationInfo to null.
        set
        {
            _configurationType = value;
            if (_configurationType != ConfigurationType.File)
                FilePath = string.Empty;
            if (_configurationType != ConfigurationType.Application)
                ApplicationInfo = null;
            if (_configurationType != ConfigurationType.Store)
                ComposableConfigurationStore = null;
        }
    }

    public bool IsSmc { get; set; }
    public bool IsInServiceMode { get; set; }
    public bool HasChanges { get; set; }

    /// <summary>
    /// Chains to the two-argument constructor, giving type Unknown, an empty path and IsSmc set to
    /// true.
    /// </summary>
    public ConfigurationInfo() : this(ConfigurationType.Unknown, string.Empty)
    {
    }

    public ConfigurationInfo(ConfigurationType configurationType, string filePath) : this(configurationType, filePath, true)
    {
    }
        
    public ConfigurationInfo(ConfigurationType configurationType, string filePath, bool isSmc)
    {
        // The type is assigned before FilePath, so the path given here is kept even when the type
        // is not File. For example, (Unknown, "a.cfg") leaves FilePath as "a.cfg".
        ConfigurationType = configurationType;
        FilePath = filePath;
        IsSmc = isSmc;
        HasChanges = false;
        ApplicationInfo = null;
        ComposableConfigurationStore = null;
        CultureInfo = null;
    }
        
    public override string ToString()
    {
        return $"ConfigurationType = {ConfigurationType}\nHasChanges = {HasChanges}\nIsSmc = {IsSmc}\nFilePath = {FilePath}\nApplicatioInfo = {ApplicationInfo?.ToString() ?? "null"}\nComposableConfigurationStore = {ComposableConfigurationStore?.ToString() ?? "null"}";
    }
}
