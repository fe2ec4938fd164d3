/*
 * Exposes configuration properties through IConfigurable by forwarding the public get and set
 * calls to protected virtual hooks that subclasses override.
 */
using CALREFEN.Composables;
using CALREFEN.Toolkit.Configuration;

namespace CALREFEN.Toolkit
{
    public abstract class ConfigurableBase : InitializableComposableBase, IConfigurable
    {
        public ConfigurationSection GetConfigurationProperties()
        {
            return OnGetConfigurationProperties();
        }
        public void SetConfigurationProperties(ConfigurationSection configurationSections)
        {
            OnSetConfigurationProperties(configurationSections);
        }

        /// <summary>
        /// By default a configurable offers no properties and ignores any it is given.
        /// </summary>
        protected virtual ConfigurationSection OnGetConfigurationProperties()
        {
            return null;
        }
        protected virtual void OnSetConfigurationProperties(ConfigurationSection configurationSection)
        {
        }
    }
}
