/*
 * Configurable component base where the public get and set calls forward to protected virtual
 * hooks that subclasses override.
 */
using CALREFEN.Composables;
using CALREFEN.Toolkit.Configuration;

namespace CALREFEN.Toolkit
{
    public abstract class ConfigurableBase : InitializableComposableBase, IConfigurable
    {
        #region Methods

        public ConfigurationSection GetConfigurationProperties()
        {
            return OnGetConfigurationProperties();
        }

        public void SetConfigurationProperties(ConfigurationSection configurationSections)
        {
            OnSetConfigurationProperties(configurationSections);
        }

        /// <summary>
        /// Default: no configuration section, so callers get null.
        /// </summary>
        protected virtual ConfigurationSection OnGetConfigurationProperties()
        {
            return null;
        }

        /// <summary>
        /// Default ignores the section it is given.
        /// </summary>
        protected virtual void OnSetConfigurationProperties(ConfigurationSection configurationSection)
        {
        }

        #endregion
    }
}
