namespace CALREFEN.Toolkit.Configuration
{
    /// <summary>
    /// Reads and writes an object's settings as a ConfigurationSection.
    /// </summary>
    public interface IConfigurable
    {
        ConfigurationSection GetConfigurationProperties();
        void SetConfigurationProperties(ConfigurationSection configurationSection);
    }
}
